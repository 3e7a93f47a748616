/*
 * Shows or hides each child of this object depending on whether the current character has
 * completed trainings, and writes the count into the first active label found below it. It
 * refreshes on Start, on each later OnEnable, and on character selection or training events while
 * enabled and active in the hierarchy.
 */
using UnityEngine;

public class TrainingCompletedAdv :MonoBehaviour, EventPublisher.Listener {

	bool started = false;

	#region MonoBehaviour methods
	void Start(){
		EventPublisher.Register(this, 
		                        GameEvent.CHARACTER_SELECTION_CHANGED,
		                        GameEvent.TRAINING_CONSUMED,
		                        GameEvent.TRAINING_COMPLETED);
		// started stops OnEnable, which runs before Start on first activation, from refreshing
		// before registration.
		started = true;
		RefreshData();
	}
	void OnEnable(){
		if( started ){
			RefreshData();
		}
	}
	void OnDestroy(){
		EventPublisher.Unregister(this);
	}
	#endregion

	public void OnPublisherEvent(GameEvent eventMask, params object[] param){
		// Events arriving while disabled or inactive are ignored; Start and OnEnable refresh on their own.
		if( enabled && gameObject.activeInHierarchy ){
			RefreshData();
		}
	}

	public void RefreshData(){
		bool activate= false;
		int count= 0;
		Character character= CharacterManager.CurrentCharacter();
		TrainingManager manager = Singleton<TrainingManager>.Instance;
		if( character != null && manager != null) {
			count = manager.GetCompletedCount( task => task.character == character);
			activate = count > 0 ;
		}
		Show(activate);
		if(activate){
			// Show runs first so the children are active, because GetComponentInChildren skips
			// inactive objects by default.
			transform.GetComponentInChildren<UILabel>().text = count.ToString();
		}
	}

	void Show(bool activate){
		for( int i=0, max = transform.childCount; i < max; i++){
			transform.GetChild(i).gameObject.SetActive(activate);
		}
	}
}
