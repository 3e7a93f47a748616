/*
 * Shows the current character's challenge list and turns a tap on a row into a started challenge.
 * Start subscribes to ChallengeManager events, and OnDestroy removes the same handlers.
 * RefreshContents either asks the manager to load matches, flags a rebuild that Update performs on
 * a later frame, or just shows the existing list. A selection goes through three checks in turn: a
 * locked challenge is sent to quick skip, a recommended-training hint runs first if needed, and
 * then the energy check. After those it reaches purchase and StartChallenge, whose outcome comes
 * back through the subscribed events.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using DG.Tweening;


public class ChallengeListController : MonoBehaviour
{
	public GameObject	pageTitle;
	public GameObject 	scrollView;
	public UIArrayListWrapped listView;
	public AudioClip	boughtClip;
	public GameObject	opponentView;
	/// <summary>
	/// Row picked in OnChallengeSelected; OnQuickUnlockCompleted reads it to refresh that row and
	/// then clears it.
	/// </summary>
	GameObject			selectedChallenge;
	/// <summary>
	/// Set by RefreshContents or the loaded event and polled in Update, so the rebuild runs on the
	/// next frame; BuildContainer clears it.
	/// </summary>
	bool				rebuildContainer;
	QuickSkipChallenge quickSkip;

	void Start()
	{
		ChallengeManager.Instance.OnChallengeStarted 		+= HandleStartSuccess;
		ChallengeManager.Instance.OnChallengeStartFailure 	+= HandleStartFailure;
		ChallengeManager.Instance.OnQuickUnlock 			+= OnQuickUnlockCompleted;
		ChallengeManager.Instance.OnChallengesUpdated		+= HandleOnChallengesUpdated;
		ChallengeManager.Instance.OnChallengesLoaded      	+= HandleOnChallengesLoaded;

		// Added at runtime; OnChallengeSelected uses it only for locked challenges.
		quickSkip = gameObject.AddComponent<QuickSkipChallenge>();
	}

	void Update()
	{
		if(rebuildContainer)
			BuildContainer(ChallengeManager.Instance.GetChallengesArray(CharacterManager.CurrentCharacter()));
	}

	void OnDestroy()
	{
		// Removes every handler added in Start so the manager singleton keeps no references to
		// this destroyed component.
		ChallengeManager.Instance.OnChallengeStarted 		-= HandleStartSuccess;
		ChallengeManager.Instance.OnChallengeStartFailure 	-= HandleStartFailure;
		ChallengeManager.Instance.OnQuickUnlock 			-= OnQuickUnlockCompleted;
		ChallengeManager.Instance.OnChallengesUpdated		-= HandleOnChallengesUpdated;
		ChallengeManager.Instance.OnChallengesLoaded		-= HandleOnChallengesLoaded;
	}

	void DestroyObject(GameObject go)
	{
		go.SetActive( false );
	}

	private void ShowPanel( bool show )
	{
		listView.gameObject.SetActive( show );
	}
	
	void EnableCloseButton(bool enable)
	{
		transform.FindChild("SubMenuBtnRow/ibtn_close").GetComponent<UIImageButtonEx>().emulateDisableWithColor = true;
		transform.FindChild("SubMenuBtnRow/ibtn_close").GetComponent<UIImageButtonEx>().isEnabled = enable;
	}

	void ShowArrow(ChallengeListItem item)
	{
		SingletonMonobehavior<Tutorial>.Instance.EnableTutorialArrow( "BetArrow", true );
		SingletonMonobehavior<Tutorial>.Instance.SetArrowTarget( "BetArrow", item.btnPlay );
	}

	void RefreshContents()
	{
		// During a tutorial, scrolling is frozen and the close button is disabled; otherwise the
		// rate prompt is offered instead.
		if (SingletonMonobehavior<Tutorial>.Instance.TutorialInProgress == true)
		{
			// Trick to avoid scroll while tutorial is playing
			scrollView.GetComponentInParent<UIDraggablePanel>().scale = Vector3.zero;
			EnableCloseButton(false);
		}
		else
		{
			EnableCloseButton(true);
			Singleton<RateUs>.Instance.ShowRateApp();
		}

		Character character = CharacterManager.CurrentCharacter();
		ChallengeCategory category = ChallengeManager.Instance.GetContainerForCharacter(character);
		IList<Challenge> challenges = ChallengeManager.Instance.GetChallengesArray(character);

		UITools.SetLocalizedText(pageTitle, category.id);

		// With no challenges yet, the list is hidden and loading is requested;
		// HandleOnChallengesLoaded later sets the rebuild flag.
		if(challenges.Count == 0)
		{
			listView.gameObject.SetActive(false);
			ChallengeManager.Instance.LoadMatches(character, category);
		}
		else if ((object)listView.Contents != (object)challenges)
		{
			ShowPanel( false );
			rebuildContainer = true;
		}
		else
		{
			ShowPanel( true );
			rebuildContainer = false;
		}	
	}
	
	void OnChangePanel()
	{
		selectedChallenge   = null;
		// Nulling Contents makes the next RefreshContents see a different reference and rebuild.
		listView.Contents 	= null;
	}

	void OnClosing()
	{
		if (SingletonMonobehavior<Tutorial>.Instance.TutorialInProgress == true)
		{
			SingletonMonobehavior<Tutorial>.Instance.DisableAllArrows();
		}

		CancelInvoke("Show");
	}

	void OnBack(GameObject btn)
	{
		// Steps back one screen when a tournament is active, otherwise two.
		if(TournamentManager.Instance.HasActiveTournament() == true)
		   UIManager.Instance.Back(1);
		else
			UIManager.Instance.Back(2);
	}
	
	void BuildContainer(IList<Challenge> challenges)
	{
		ShowPanel(true);

		int index = 0;
		bool isTutorialInProgress = SingletonMonobehavior<Tutorial>.Instance.TutorialInProgress;

		foreach (Challenge challenge in challenges) 
        {
			// Outside a tutorial every challenge is available; during one, only the first is, e.g.
			// three challenges give true, false, false.
			challenge.is_available = !isTutorialInProgress || index == 0;
			index++;
        }

		listView.Contents = challenges as IList;

		if(isTutorialInProgress == true)
		{
			// Takes the list view's first child as the row of the first challenge and points the
			// tutorial arrow at its play button.
			ChallengeListItem cli = listView.transform.GetChild(0).GetComponent<ChallengeListItem>();
			ShowArrow(cli);
		}

		rebuildContainer = false;
	}
	
	void OnChallengeSelected(GameObject go)
	{
		selectedChallenge = go;

		ChallengeListItem item = go.GetComponent<ChallengeListItem>();

		Character boxer         = CharacterManager.CurrentCharacter();
		Challenge challenge     = item.Descriptor;


		// Quick skip reports through OnQuickUnlock, handled by OnQuickUnlockCompleted using
		// selectedChallenge.
		if(challenge.IsLocked( ChallengeClient.Now ) == true)
		{
			quickSkip.SkipChallengeLock( challenge );
			return;
		}

		bool recommendTraining	= GameActivities.ChallengeRequireTraining( boxer, challenge.Description.limit_level );

		if (recommendTraining == true)
		{
			string text = TextManager.GetFormattedText("TXT_alert_training", challenge.Description.limit_level);
			// The hint receives the energy check as its continuation, so the challenge can still
			// start after the hint.
			Shorcuts.ShowTrainHint( text, () => 
									CheckEnergyAndStart( boxer, challenge ) );
			return;
		}
		
		CheckEnergyAndStart( boxer, challenge );
	}

	private void CheckEnergyAndStart(Character boxer, Challenge challenge)
	{
		// Only strictly less energy is refused; energy 5 against cost 5 goes on to the purchase.
		if(boxer.energy.value < challenge.EnergyCost)
			Shorcuts.ShowNotEnoughEnergy();
		else
			GameActivities.BeginPurchase( challenge.Cost, () => ChallengeManager.Instance.StartChallenge(challenge) );	
	}

	void HandleOnChallengesUpdated()
	{
		// WORKAROUND : This method seems to be called when hiding the screen
		if(gameObject.activeSelf == false)
			return;
		// An update only redraws the existing rows, while a load flags a full rebuild.
		listView.Refresh();
	}

	void HandleOnChallengesLoaded()
	{
		// WORKAROUND : This method seems to be called when hiding the screen
		if(gameObject.activeSelf == false)
			return;
		rebuildContainer = true;
	}

	void HandleStartFailure(Challenge challenge)
	{
		string text = TextManager.GetText("TXT_chall_no_adversary");
		UIManager.ShowAlert(text, null, "OnDialogClosed");
	}

	void OnBoxerInfoClicked(GameObject btn)
	{
		GameObject obj = btn.transform.parent.gameObject;
		ChallengeListItem item = obj.GetComponentInParent<ChallengeListItem>();

		// The parent's name suffix 1, 2 or 3 selects match index 0, 1 or 2; any other suffix does
		// nothing.
		if(obj.name.EndsWith("1"))
		{
			OnViewOpponents(item.Descriptor.GetMatch(0));
		}
		else if(obj.name.EndsWith("2"))
		{
			OnViewOpponents(item.Descriptor.GetMatch(1));
		}
		else if(obj.name.EndsWith("3"))
		{
			OnViewOpponents(item.Descriptor.GetMatch(2));
		}
	}

	void OnViewOpponents(Character opponent)
	{
		// The opponent is passed through the UI context under this key before the sub panel opens.
		UIManager.Context.SetObject("CharacterViewData", opponent);
		UIManager.ShowView( opponentView, UIManager.OpenMode.SubPanel );
	}
	void HandleStartSuccess(Challenge challenge)
	{
		NGUITools.PlaySound(boughtClip);

		// Design analytics
		if (PlayerData.Instance.Tutorial.Completed)
			Analytics.SendDesignEvent( Analytics.EventArea.GP, "FIGHT_CAREER", "Buy", TournamentManager.Instance.currentTier, challenge.Description.stars );

		// The main tutorial is checked first, so at most one tutorial step is advanced.
		if(SingletonMonobehavior<Tutorial>.Instance.MainTutorial.IsRunning)
		{
			SingletonMonobehavior<Tutorial>.Instance.MainTutorial.DoStep(TutorialPhase.Step12_ArrowStartChallenge);
		}
		else if(SingletonMonobehavior<Tutorial>.Instance.SecondTutorial.IsRunning)
		{
			SingletonMonobehavior<Tutorial>.Instance.SecondTutorial.DoStep(FightTutorSteps.Fight_Step5_ConfirmChallenge);
		}

		// Lets parent objects react to the started challenge.
		SendMessageUpwards("OnChallengeStarted", challenge);
	}

	void OnQuickUnlockCompleted(Challenge challenge)
	{
		selectedChallenge.GetComponent<ChallengeListItem>().RefreshData(challenge);
		selectedChallenge = null;
		Analytics.SendValueEvent( Analytics.EventArea.GP, "FIGHT_QUICK", "QuickBuy", challenge.CurrentCharacter.Weight, challenge.Description.stars);
	}
}
