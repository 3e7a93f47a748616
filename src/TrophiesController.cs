using UnityEngine;
using System.Collections.Generic;

public class TrophiesController : MonoBehaviour 
{
    private const int ITEM_PER_PAGE = 5;

	bool started;
	GameObject target;

	/// <summary>
	/// Trophies container
	/// </summary>
	public Transform trophies;

	/// <summary>
	/// Trophy prefab
	/// </summary>
	public GameObject trophyPrefab;
	
	/// <summary>
	/// Debug: play first trophy animation
	/// </summary>
	public bool test;
	
	/// <summary>
	/// Delay before playing the sound
	/// </summary>
	public float soundDelay = 1f;

	void Start()
	{
		started = true;
		target = null;
		Refresh();
	}
	
	void Awake()
	{
		//generate trophy controls
		List<TournamentCategory> cat = GameDatabase.Instance.TournamentCategories;
		for(int i = 0; i < cat.Count; i++)
		{
			// One trophy child per category, in category order, so child i matches category i.
			NGUITools.AddChild(trophies.gameObject, trophyPrefab, true);
		}
		trophies.GetComponent<UIGrid>().repositionNow = true;
	}

	void Update()
	{
		if(target)
		{
			// Centring waits for Update so the grid has been repositioned first.
			trophies.GetComponent<UICenterOnChild>().Recenter(target, true);
			target = null;
		}
		
		if(test)
		{
			PlayTrophyAnimation(trophies.GetChild(0));
			test = false;
		}
	}
	
	public void RefreshContents()
	{
		// Before Start the children are not yet ready, so Refresh is left to Start.
		if(started) Refresh();
		PlayerData.Instance.Tutorial.SetFTE(FirstTimeEvent.GymTrophies);
	}
	
	private void Refresh()
	{
		PlayerData pd = PlayerData.Instance;
		List<TournamentCategory> cat = GameDatabase.Instance.TournamentCategories;
		string id = GameEventsTrigger.NewTrophy;
		for(int i = 0; i < cat.Count; i++)
		{
			TournamentCategory cte = cat[i];
			Transform trophy = trophies.GetChild(i);
			
			int count;
			// A missing entry leaves count at 0, which shows the trophy locked.
			pd.Trophies.TryGetValue(cte.id, out count);
			
			//set text
			UITools.SetLocalizedText(trophy, "txt_name", cte.id);
			if (count == 0)
			{
				//not available
				UITools.SetActive(trophy, "counter", false);
				UITools.ChangeSpriteAtPath(trophy, "icon_scale/img_icon", cte.iconLocked);
			}
			else
			{
				//set sprite
				UITools.ChangeSpriteAtPath(trophy, "icon_scale/img_icon", cte.icon);
				
				//set counter
				if(count > 1)
				{
					//available more than once, no need to animate
					UITools.SetActive(trophy, "counter", true);
					UITools.SetLabelValue(trophy, "counter/txt_count",  count);
					Unlock(trophy);
				}
				else
				{
					//available only once, check if it should be animated
					UITools.SetActive(trophy, "counter", false);
					if (cte.id == id)
					{
						//new trophy, play animation
						PlayTrophyAnimation(trophy);
					}
					else
					{
						Unlock(trophy);
					}
				}
				
				//register that we need to focus this trophy on selection event
				if (cte.id == id) 
				{
					target = trophy.gameObject;
				}
			}
		}
		
		//remove to prevent animating again on tab restore
		if (id != null) 
		{
			// Cleared so reopening the tab does not replay the animation.
			GameEventsTrigger.NewTrophy = null;
		}

		//focus the middle trophy if there is no new one or less than a page
		if(target == null || cat.Count < ITEM_PER_PAGE)
		{
			// With fewer than a page of trophies the middle one is centred even if a new trophy
			// was found, e.g. 4 categories centre child 2.
			target = trophies.GetChild(cat.Count / 2).gameObject;
		}
	}
	
	private void Unlock(Transform t)
	{
		t.GetComponent<Animation>().Play("trophy_unlocked", PlayMode.StopAll);
	}
	
	private void PlayTrophyAnimation(Transform t)
	{
		t.GetComponent<AudioSource>().PlayDelayed(soundDelay);
		t.GetComponent<Animation>().Play("trophy", PlayMode.StopAll);
	}
}
