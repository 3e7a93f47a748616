using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

public class TournamentView : MonoBehaviour {
	
	#region Exposed members
	// prefab pos vary
	public GameObject posChangedPrefab;
	
	// the row prefab
	public GameObject rowPrefab;
	public GameObject groupPrefab;
	
	// the container
	public Transform grid;
	
	// grid panel spacing
	public float spacing;
	// grid group spacing
	public float groupSpacing;
	
	// exposed playmatch button
	public UIImageButtonEx playMatch;
	
	// game completed dialog
	public GameObject tournamentCompletedDlg;
	
	public int rowPoolSize = 10;
	public int rowGroupSize = 30;
	public GameObject participantGymView;
	#endregion

	#region Private members
	// dedicated local player row index
	private int userRowIndex;
	public UILabel pageTitle;
	
	private List<GameObject> groupPool;
	// a pool of cloned rows
	private List<GameObject> rowPool;
	// my children pool
	private List<GameObject> rows;
	
	private TournamentManager tournamentMng;
	private bool recenter;
	private bool forceRebuild;
	private int rowUsed;
	private int groupUsed;
	
	private MenuAction state = MenuAction.NONE;
	#endregion
	
	// local view menu actions
	private enum MenuAction{
		BUILD_LAYOUT,
		REFRESH_PAGE,
		CHECK_POS,
		
		NONE
	}
	
	#region Private methods
	private void Awake()
	{
		this.groupPool = new List<GameObject>(this.rowGroupSize);
		this.rowPool = new List<GameObject>(this.rowPoolSize);
		this.rows = new List<GameObject>(this.rowPoolSize);
		
		for (int i = 0; i < this.rowGroupSize; i++)
		{
			var go = Instantiate(this.groupPrefab);
			go.hideFlags = HideFlags.HideInHierarchy;
			go.SetActive(false);
			
			this.groupPool.Add(go);
		}
		
		
		for (int i = 0; i < this.rowPoolSize; i++)
		{
			var go = Instantiate(this.rowPrefab);
			go.hideFlags = HideFlags.HideInHierarchy;
			go.SetActive(false);
			
			this.rowPool.Add(go);
		}

		// -1 means no participant row is the player's yet; RefreshParticipants sets it again on
		// every refresh before it is used as an index into rows.
		this.userRowIndex = -1;
		this.rowUsed = 0;
		this.groupUsed = 0;
		this.recenter = true;
		this.forceRebuild = false;

		this.tournamentMng = Singleton<TournamentManager>.Instance;
		this.tournamentMng.tournamentRewardPrefab = this.tournamentCompletedDlg;
		this.tournamentMng.tournamentOver.RegisterHandler(this.OnTournamentOverHandler, true);
		this.tournamentMng.tournamentRedempt.RegisterHandler(this.OnTournamentRedempt, false);
	}
	
	private void OnDestroy()
	{
		if (this.tournamentMng != null)
		{
			this.tournamentMng.tournamentOver.UnRegisterHandler(this.OnTournamentOverHandler);
			this.tournamentMng.tournamentRedempt.UnRegisterHandler(this.OnTournamentRedempt);
		}
		
		if (this.groupPool != null)
		{
			this.groupPool.Clear();
		}
		
		if (this.rowPool != null)
		{
			this.rowPool.Clear();
		}
	}
	
	// append an element to the view and to the objs pool
	private GameObject AddChild(Transform parent, List<GameObject> pool, ref int used)
	{
		// Hands out pooled objects in order; used counts how many are live, and Clear puts it back
		// to zero.
		var go = pool[used];
		
		// now isused
		used++;
		
		go.transform.parent = parent;
		go.transform.localScale = Vector3.one;
		go.layer = parent.gameObject.layer;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.hideFlags = HideFlags.None;
		go.SetActive(true);
		
		return go;
	}
	
	// refresh the partecipant views
	private void RefreshContents()
	{
		// view title
		UITools.SetLocalizedText(this.pageTitle, this.tournamentMng.activeTournament.category.id);
		
		// show tut if first time
		SingletonMonobehavior<Tutorial>.Instance.ShowHelpScreenFormat(TutorText.HELP_TOURNAMENTS_LDB, SingletonMonobehavior<Tutorial>.Instance.TutorialInProgress, this.tournamentMng.activeTournament.getMaxPositionForPromotion());
		
		if (SingletonMonobehavior<Tutorial>.Instance.TutorialInProgress)
		{
			transform.FindChild("SubMenuBtnRow/ibtn_close").GetComponent<UIImageButtonEx>().isEnabled = false;
		}
		
		this.state = MenuAction.BUILD_LAYOUT;
	}
	
	private void OnClosing()
	{
		if (SingletonMonobehavior<Tutorial>.Instance.TutorialInProgress)
		{
			SingletonMonobehavior<Tutorial>.Instance.DisableAllArrows();
		}
	}
	
	private void OnChangePanel()
	{
		// restore to top
		this.recenter = true;
		
		if (this.forceRebuild)
		{
			this.Clear();
		}
	}
	
	private void Clear()
	{
		// Rows and headers leave the grid first so that the hidden pool objects are no longer laid
		// out under it.
		grid.DetachChildren();

		for (int i = 0; i < this.groupUsed; i++)
		{
			this.groupPool[i].SetActive(false);
			this.groupPool[i].hideFlags = HideFlags.HideInHierarchy;
		}
		
		for (int i = 0; i < this.rowUsed; i++)
		{
			this.rowPool[i].SetActive(false);
			this.rowPool[i].hideFlags = HideFlags.HideInHierarchy;
		}

		// reset indexes
		this.rows.Clear();
		this.rowUsed = 0;
		this.groupUsed = 0;
	}
	
	private void Update()
	{
		switch (this.state)
		{
		case MenuAction.BUILD_LAYOUT:
			// The layout is built once and reused across refreshes; it is torn down only when a
			// redemption has set forceRebuild.
			if (this.rows.Count == 0 || this.forceRebuild)
			{
				if (this.rows.Count > 0) // forcerebuild request
				{
					this.Clear();
				}
				
				this.MakeGridLayout();
			}
			
			this.state = MenuAction.REFRESH_PAGE;
			break;
			
		case MenuAction.REFRESH_PAGE:
			if (tournamentMng.activeTournament.isRunning)
			{
				// disable during animations
				this.playMatch.isEnabled = false;
				// get data and show match result, then completed if it's the last match
				this.tournamentMng.Rankings(this.RefreshParticipants);
			}
			else
			{
				this.OnTournamentCompleted();
			}

			this.state = MenuAction.NONE;
			break;
			
		case MenuAction.CHECK_POS:
			if (tournamentMng.activeTournament != null && 
			    tournamentMng.activeTournament.isRunning && 
			    tournamentMng.activeTournament.isPositionChanged)
			{
				BonusAnimations.Instance.SpawnPositionChanged(tournamentMng.activeTournament.positionDelta, posChangedPrefab, transform.FindChild("scroll_view").position);
				tournamentMng.activeTournament.isPositionChanged = false;
			}
			
			this.state = MenuAction.NONE;
			break;
		}
	}

	private void OnShowingHelp(bool show)
	{
		this.playMatch.isEnabled = !show;
	}

	private void OnPlayMatch(GameObject btn)
	{
		if(SingletonMonobehavior<Tutorial>.Instance.TutorialInProgress)
		{
			SingletonMonobehavior<Tutorial>.Instance.SecondTutorial.DoStep(FightTutorSteps.Fight_Step4_PlayMatch);
		}
		this.SendMessageUpwards("PlayMatch", SendMessageOptions.RequireReceiver);
	}
	
	// polled data updated
	private bool OnTournamentOverHandler()
	{
		// If the view is hidden, returning false leaves the event unhandled here, and the
		// completion dialog is not shown.
		if (!this.gameObject.activeInHierarchy || !this.gameObject.activeSelf)
		{
			return false;
		}
		
		this.OnTournamentCompleted();
		return true;
	}
	// polled data updated
	private bool OnTournamentRedempt()
	{
		this.forceRebuild = true;
		// Only marks the layout as stale; the rebuild happens on the next panel change or the next
		// BUILD_LAYOUT.
		return false;
	}
	// show board info screen
	private void OnTournamentCompleted()
	{
		// disable button after completion
		this.playMatch.isEnabled = false;

		if (this.tournamentMng.HasFinalResults())
		{
			this.OnFinalResults();
		}
		else
		{
			this.tournamentMng.Complete(this.OnFinalResults);
		}
	}
	
	private void OnFinalResults()
	{
		// ensure all contest rows are visible
		this.recenter = true;
		this.RefreshParticipants();
		
		GameEventsTrigger.AddEvent(new TournamentCompletedEvent());
	}
	
	// get data from db and fill rows
	private void RefreshParticipants()
	{
		if (!gameObject.activeInHierarchy)
		{
			return;
		}
		
		var tournament = Singleton<TournamentManager>.Instance.activeTournament;
		userRowIndex = -1;
		
		// data arrived update & reset scrollpanel
		for (int i = 0; i < tournament.mParticipants.Count; ++i)
		{
			// Rows are filled by index, so there must be at least as many rows as participants, in
			// the order MakeGridLayout created them.
			rows[i].GetComponent<PartecipantRow>().SetData(tournament.mParticipants[i]);
			
			// find the user
			if (tournament.mParticipants[i].isPlayer)
			{
				userRowIndex = i;
			}
		}

		if (!grid.gameObject.activeSelf)
		{
			grid.gameObject.SetActive(true);
		}
		
		// update bounds & reset scrollbars
		grid.GetComponentInParent<UIDraggablePanel>().UpdateScrollbars();
		
		// ensure max position is visible
		if (this.recenter)
		{
			// allow layout changes based on info size and enabled settings ( ex show reward true/false)
			grid.GetComponentInChildren<UICenterOnChild>().CenterTo(
				rows[userRowIndex]
			);
			
			// don't restrict panel, as center is set the first row 
			var dragger = grid.parent.GetComponent<UIDraggablePanel>();
			
			if(dragger.restrictWithinPanel)
			{
				dragger.RestrictWithinBounds(false);
			}

			// reset restore flag
			this.recenter = false;
		}
		
		// enable button 
		this.playMatch.isEnabled = !this.tournamentMng.IsTournamentOver();
		
		if(SingletonMonobehavior<Tutorial>.Instance.TutorialInProgress)
		{
			SingletonMonobehavior<Tutorial>.Instance.EnableTutorialArrow("SmallLeftArrow", true);
			SingletonMonobehavior<Tutorial>.Instance.SetArrowTarget("SmallLeftArrow", this.playMatch.gameObject);
		}
		
		// use this state to show particpant positions delta animation
		this.state = MenuAction.CHECK_POS;
	}
	
	private void MakeGridLayout()
	{
		var tournament = Singleton<TournamentManager>.Instance.activeTournament;
		Vector3 sPos = Vector3.zero;
		
		// rebuild list from participants
		foreach (var group in tournament.groups)
		{
			// create new default row for group inf
			GameObject row = this.AddChild(grid, groupPool, ref groupUsed);
			
			// setup group info
			this.SetGroupInfo(row, group, tournament.category);

			// add off-screen translation to grid
			row.transform.localPosition = sPos;
			// The group header sits half a group gap plus half a row gap above its first row, so
			// with spacing 20 and groupSpacing 40 the first row lands 30 units lower.
			sPos.y -= (this.groupSpacing / 2 + this.spacing / 2);
			
			// Board positions are inclusive on both ends, so a group spanning 1..5 takes five rows
			// from rowPool; all groups together must not need more than rowPoolSize rows, or
			// pool[used] in AddChild runs past the list.
			for (int i = group.minBoardPosition; i <= group.maxBoardPosition; ++i)
			{
				// create new row and add to list
				row = this.AddChild(this.grid, this.rowPool, ref rowUsed);

				// small translation
				row.transform.localPosition = sPos;
				rows.Add(row);
				if (i < group.maxBoardPosition)
				{
					sPos.y -= this.spacing;
				}
				else
				{
					// After a group's last row the cursor drops a whole group gap, and the next
					// header then adds its own half gaps before its first row.
					sPos.y -= this.groupSpacing;
				}
			}
		}
		
		// Clearing the flag here keeps the next BUILD_LAYOUT from tearing down a layout that
		// already matches the current groups.
		this.forceRebuild = false;
		grid.GetComponentInParent<UIDraggablePanel>().ResetPosition();
		// disable components for equal refresh time
		grid.gameObject.SetActive(false);
	}
	
	private void SetGroupInfo(GameObject go, TournamentGroup group, TournamentCategory category)
	{
		var row = go.GetComponent<TournamentGroupRow>();
		
		// show cup sprite if promoted
		if (group.promoteToNextCategory)
		{
			row.cup.gameObject.SetActive(true);
			UITools.ChangeSpriteAtPath(row.cup, "scaled/img_cup", category.icon, true);
		}
		// hide if no promote
		else
		{
			row.cup.gameObject.SetActive(false);
		}

		// Label
		UITools.SetLocalizedText(row.groupId, group.id);

		// rewards (only coins & gems supported, no other reward!)
		if (group.reward.coins > 0 && group.reward.gems > 0)
		{
			UITools.SetLabelIncrement(row.coins.transform, group.reward.coins);
			UITools.SetLabelIncrement(row.bucks.transform, group.reward.gems);
		}
		else if (group.reward.coins > 0)
		{
			UITools.SetLabelIncrement(row.coins.transform, group.reward.coins);

			// disable icon
			row.bucks.gameObject.SetActive(false);
		}
		else if (group.reward.gems > 0)
		{
			UITools.SetLabelIncrement(row.bucks.transform, group.reward.gems);
			
			row.coins.gameObject.SetActive(false);
		}
		// nothing to show
		else
		{
			row.coins.gameObject.SetActive(false);
			row.bucks.gameObject.SetActive(false);
		}
		
		// recenter icons
		row.Align();
	}
	
	private void ShowParticipantsGym(TournamentPartecipant row)
	{
		UIManager.Context.SetObject("Participant", row);
		UIManager.ShowView(this.participantGymView, UIManager.OpenMode.SubPanel);
	}
	#endregion
}
