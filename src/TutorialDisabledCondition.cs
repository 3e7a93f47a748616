using UnityEngine;

/*
 * This class enables/disables menu and navigation buttons
 * according to the tutorial state.
 */ 

public class TutorialDisabledCondition : ButtonActiveCondtion {
	/* The element is disabled while the main tutorial runs until a specific tutorial step is reached,
		UI element is activated if step is reached. By default the element is activated
		at Step20_PopupEndTutorial.
	 */
	public TutorialPhase enableAfterPhase = TutorialPhase.Step20_PopupEndTutorial;
	
	/// <summary>
	/// Outside the running main tutorial the element is always enabled; during it, only once the
	/// configured phase is reached or passed.
	/// </summary>
	protected override bool Condition(){
		if( SingletonMonobehavior<Tutorial>.Instance.MainTutorial.IsRunning) {
			return SingletonMonobehavior<Tutorial>.Instance.MainTutorial.IsPhaseGTE(enableAfterPhase);
		} else { // not running
			return true;
		}
	}
}
