/*
 * Lists the day's betting matches in a grid and sends a bet click to the details view. It also
 * runs the first tutorial step, and opens the quick-skip dialog once every match is done.
 * updateList marks the grid as stale: refreshes and the BETTING_UNLOCKED event set it, and
 * FillMatchList clears it. Refreshes that arrive before Start wait until Start runs. The
 * QuickSkipBetting added in Awake calls UpdateMatchList again when it closes.
 */
using UnityEngine;

public class BettingList : MonoBehaviour, EventPublisher.Listener 
{
	public GameObject betDetails;
	public GameObject scrollView;

	UIGrid list;
	bool started;
	bool updateList;
	QuickSkipBetting quickSkip;

	void Awake()
	{
		quickSkip = gameObject.AddComponent<QuickSkipBetting>();
		quickSkip.onClosed = OnQuickSkipClosed;
	}

	// Use this for initialization
	void Start ()
	{
		started = true;
		list = scrollView.GetComponentInChildren<UIGrid>();
		UpdateMatchList();
		EventPublisher.Register( this,GameEvent.BETTING_UNLOCKED );
	}

	void OnDestroy()
	{
		EventPublisher.Unregister(this);
	}

	void RefreshContents ()
	{
		updateList = true;
		if (started)
		{
			UpdateMatchList();
		}
	}

	void OnClosing()
	{
		Tutorial.Instance.DisableAllArrows();
	}

	void ShowMoreBettingDialog ( )
	{
		quickSkip.Show();
	}

	/// <summary>
	/// Tutorial status is recomputed first so it reflects the current betting total. The step-1
	/// tutor and the quick-skip dialog can appear on every call.
	/// </summary>
	void UpdateMatchList()
	{
		BettingManager.Instance.UpdateTutorialStatus();
		if (BettingManager.Instance.IsTutorialRunning)
		{
			Tutorial.Instance.ShowTutor( TutorText.TUTOR_BETTING_STEP_1 , OnTutorClosed );
			Analytics.SendDesignEvent(Analytics.EventArea.GP , "BET_TUTORIAL" , "Start");
		}

		if(updateList)
		{
			FillMatchList();
		}

		if( BettingManager.Instance.AllBettingsCompleted )
		{
			ShowMoreBettingDialog();
		}
	}

	/// <summary>
	/// Reads grid children by index, so the grid must hold at least MatchCount items. The first
	/// match's bet button gets the tutorial arrow and the others are disabled, then scrolling and
	/// the menu bar are locked.
	/// </summary>
	void OnTutorClosed()
	{
		BettingData bettingData = BettingManager.Instance.Betting;
		for(int i=0 ; i<bettingData.MatchCount ; i++ )
		{
			var bet1 = list.transform.GetChild(i).GetComponent<BettingListItem>().btnBet;
			if (i == 0)
			{
				Tutorial.Instance.EnableTutorialArrow("BetArrow", true);
				Tutorial.Instance.SetArrowTarget("BetArrow", bet1);
			}
			else
			{
				bet1.GetComponent<UIImageButtonEx>().isEnabled = false;
			}
		}
		scrollView.GetComponent<Collider>().enabled = false;
		UIManager.Instance.EnableMenubar(false);
	}

	/// <summary>
	/// Grid children are reused by index rather than created. The focus index is capped at
	/// MatchCount - 2, so with 5 matches and the selection at index 4 the view centers on child 3.
	/// Widgets are made non-static while they change and static again afterwards.
	/// </summary>
	void FillMatchList()
	{
		UIDraggablePanel store = scrollView.GetComponentInChildren<UIDraggablePanel>();
		store.panel.widgetsAreStatic = false;
		BettingData bettingData = BettingManager.Instance.Betting;
		BettingMatch lastBet = BettingManager.Instance.selectedMatch;

		int focusIndex = 0;
		if( bettingData != null)
		{
			for(int i=0 ; i<bettingData.MatchCount ; i++ )
			{
				BettingMatch match = bettingData.GetMatch(i);
				Transform item = list.transform.GetChild(i);
				item.GetComponent<BettingListItem>().RefreshData( match );
				UIEventListener.Get(item.GetComponent<BettingListItem>().btnBet).onClick = OnBet;
				// Compared by reference, not by id. Replacing Betting nulls selectedMatch, so
				// focus then stays at index 0.
				if (lastBet != null && (object)lastBet == (object)match)
				{
					focusIndex = i;
				}
			}
            list.Reposition();
            
			int index = Mathf.Min( focusIndex , bettingData.MatchCount - 2 );
			GameObject child = list.transform.GetChild( index ).gameObject;
			list.gameObject.GetComponent<UICenterOnChild>().Recenter( child , true);
		}
		else
		{
			foreach( Transform child in list.transform)
			{
				child.gameObject.SetActive(false);
			}
		}
		store.panel.widgetsAreStatic = true;
		updateList = false;
	}

	void OnBet( GameObject go ) 
	{
		var item = NGUITools.FindInParents<BettingListItem>(go);
		BettingManager.Instance.selectedMatch = item.match;
		UIManager.ShowView( betDetails , UIManager.OpenMode.SubPanel);
		Analytics.SendDesignEvent(Analytics.EventArea.GP , "BET" , "Bet");

	}

	void OnQuickSkipClosed()
	{
		UpdateMatchList();
	}

	/// <summary>
	/// When the list is hidden it is only flagged, and the next RefreshContents rebuilds it.
	/// </summary>
	public void OnPublisherEvent( GameEvent eventID , params object[] param )
	{
		updateList = true;
		if ( !gameObject.activeInHierarchy )
		{
			return;
		}
		UpdateMatchList();
	}
}
