/*
 * Drives the boxer-selection screen: a scrolling list with one panel per configured slot, a 3D
 * preview of the centered boxer, and tutorial arrows and hints. Awake creates the panels hidden
 * under this object. Start moves them into the scroll list and raises the refresh flag, so the
 * first Update runs RefreshPage. RefreshPage rebuilds the BoxerData adapters from the character
 * list and the player's slot count, then pushes them to the panels. After that, the list's
 * centering callback, published game events and the button handlers that receive a panel's
 * GameObject keep the preview, spinner, injury marker and selection in step. Buying a slot keeps
 * the slot being bought in a field across the purchase prompt, the server request and its
 * completion handler.
 */
using System.Collections.Generic;
using BC_Json;
using UnityEngine;

public class BoxerSelection : MonoBehaviour, EventPublisher.Listener
{
	// Injected vars
	public GameObject scrollView;
	public GameObject equipView;
	public GameObject trainingView;
	public GameObject stage;
	public Transform trainingSpinner;
	public Transform injuryObject;
	public GameObject boxerItemPrefab;
	
	/// <summary>
	/// The "list" child of scrollView. Start parents the pooled panels to it in slot order, so
	/// child i shows _listAdapter[i].
	/// </summary>
	private Transform scrollList;
	/// <summary>
	/// Index of the selected slot in both _listAdapter and scrollList. RefreshCharacters resets it
	/// to 0, and OnCharacterSelected sets it from the chosen slot's number.
	/// </summary>
	private int _currentSelection;
	/// <summary>
	/// Set by OnBuySlot, read by SendBuySlotRequest and OnBuySlotComplete, and set back to null
	/// once the purchase completes.
	/// </summary>
	private BoxerData _unlockingSlot;
	/// <summary>
	/// One BoxerData per slot. RefreshCharacters creates them on its first run and reuses them on
	/// every later run.
	/// </summary>
	private List<BoxerData> _listAdapter;
	private UIBoxerTexture boxerTexture;
	/// <summary>
	/// Set by Start and RefreshContents. Update consumes it, so the rebuild runs on a later frame,
	/// after Start has found scrollList and boxerTexture.
	/// </summary>
	private bool refresh;
	private int phase;
	/// <summary>
	/// Panels created in Awake. Start indexes the first numSlots entries.
	/// </summary>
	private List<GameObject> pool;
	private QuickSkipHealing quickHeal;
	
	void Awake()
	{
		// Awake fills the pool before Start reads it.
		pool = new List<GameObject>();
		InitList();
	}

	// Use this for initialization
	void Start ()
	{
		BoxerSlots slots = GameDatabase.Instance.BoxerSlotsConfig;
		// When centering on a panel finishes, the list calls OnSelectionChanged to update the
		// preview.
		scrollView.GetComponentInChildren<UICenterOnChild>().onFinished = OnSelectionChanged;
		scrollList = scrollView.transform.FindChild("list");
		// Added at runtime. OnHealNow uses it.
		quickHeal = gameObject.AddComponent<QuickSkipHealing>();
				
		// Only a capacity is reserved here. The list stays empty until RefreshCharacters sees
		// Count == 0 and fills it.
		_listAdapter = new List<BoxerData>(slots.numSlots);
		for (int i = 0; i < slots.numSlots; ++i)
		{
			GameObject boxer = pool[i];
			// Clears the HideInHierarchy flag that InitList set, now that the panel belongs in the
			// list.
			boxer.hideFlags = HideFlags.None;
			
			boxer.transform.parent = scrollList;
			boxer.transform.localPosition = Vector3.zero;
			boxer.SetActive(true);
		}
		
		// Defers the first page build to Update.
		refresh = true;
		
		boxerTexture = transform.FindChild("boxer/BoxerTexture").GetComponent<UIBoxerTexture>();

		// Training and purchase events refresh the panels. OnDestroy unregisters this listener.
		EventPublisher.Register(this, GameEvent.TRAINING_CONSUMED, GameEvent.TRAINING_COMPLETED, GameEvent.CHARACTER_BOUGTH);
	}
	
	void Update()
	{
		if (refresh)
		{
			RefreshPage();
		}
	}
	
	private void InitList()
	{
		BoxerSlots slots = GameDatabase.Instance.BoxerSlotsConfig;
		for (int i = 0; i < slots.numSlots; ++i)
		{
			// Every panel starts at this object's local position and stays hidden until Start
			// moves it under the list.
			Vector3 pos = this.transform.localPosition;
			GameObject boxer = Instantiate(boxerItemPrefab, pos, Quaternion.identity) as GameObject;
			boxer.hideFlags = HideFlags.HideInHierarchy;
			boxer.transform.parent = this.transform;
			boxer.transform.localScale = Vector3.one;
			boxer.layer = this.gameObject.layer;
			pool.Add(boxer);
		}
	}
	
	void OnDestroy()
	{
		EventPublisher.Unregister(this);
	}
	
	public void OnClosing()
	{
		// Tears down the preview and clears the tutorial and context flags, so the next opening
		// starts from the current character.
		GetComponentInChildren<UIBoxerTexture>().Release();
		stage.GetComponent<Character3DSelection>().ResetRenderStage();
		UIManager.Context.SetBool("ShowTrainingArrow", false);
		UIManager.Context.SetBool("BoxerSelFreeSlotMode", false);
		Tutorial.Instance.DisableAllArrows();
		if (Tutorial.Instance.MainTutorial.IsRunning)
		{
			UIManager.Instance.GetMenuBar().EnableTab("tab_boxers", false);
		}
		// Without this, the next RefreshCharacters would focus the previously requested boxer
		// again.
		UIManager.Context.RemoveKey("BoxerSeleFocus");
		
		scrollList.gameObject.SetActive(false);
		boxerTexture.gameObject.SetActive(false);
	}
	
	public void RefreshContents()
	{
		refresh = true;
		// Resets the stage and hides the spinner and injury marker right away. The list itself is
		// rebuilt later by Update through RefreshPage.
		stage.GetComponent<Character3DSelection>().InitRenderStage("CameraLarge");
		trainingSpinner.gameObject.SetActive(false);
		injuryObject.gameObject.SetActive(false);
	}
	
	#region EventPublisher.Listener
	
	public void OnPublisherEvent (GameEvent eventMask, params object[] param)
	{
		// Events that arrive while the screen is inactive are dropped.
		if (!gameObject.activeSelf) return;
		
		if (eventMask == GameEvent.CHARACTER_BOUGTH)
		{
			// Buying a character changes the number of occupied slots, so the scroll position is
			// reset and every adapter is rebuilt.
			scrollList.GetComponentInParent<UIDraggablePanel>().ResetPosition();
			RefreshCharacters();
		}
		else if (this.enabled && this.gameObject.activeSelf)
		{
			// Training events only refresh each panel's notification and the spinner. This happens
			// only while the component is also enabled.
			foreach (Transform panel in scrollList)
			{
				panel.GetComponent<CharacterSelectionItem>().RefreshNotification();
			}
			RefreshTrainingSpinner();
		}
	}
	
	#endregion
	
	#region Event Handlers
	
	private void RefreshPage()
	{
		stage.GetComponent<Character3DSelection>().InitRenderStage("CameraLarge");
		trainingSpinner.gameObject.SetActive(false);
		
		boxerTexture.gameObject.SetActive(true);
		// Init needs the camera that InitRenderStage has just prepared.
		boxerTexture.Init(stage.GetComponent<Character3DSelection>().currentCamera);
		
		scrollList.gameObject.SetActive(true);
		
		scrollList.GetComponentInParent<UIDraggablePanel>().ResetPosition();
		RefreshCharacters();
		
		// Cleared only after the rebuild, so the rebuild runs once per request.
		refresh = false;
	}
	
	/// <summary>
	/// During the main tutorial, step 6 advances to step 7, and both step 6 and step 8 show a popup
	/// whose callback starts the tutorial fight. Outside the tutorial, one message is shown per
	/// refresh, in this priority: injury, then the training arrow when nothing is pending, then the
	/// too-many-loses hint, otherwise the help screen. The injury and loss events are consumed, so
	/// each is shown only once.
	/// </summary>
	void ShowTutor()
	{
		if (Tutorial.Instance.MainTutorial.IsRunning)
		{
			if (Tutorial.Instance.MainTutorial.IsPhase(TutorialPhase.Step6_ConfirmBuy))
			{
				Tutorial.Instance.MainTutorial.DoStep(TutorialPhase.Step7_PopupTutGym7);
				
				Tutorial.Instance.ShowTutor(TutorText.TUTOR_GYM_STEP_7,
					() => { TutorGotoFight(); },
					null);
			}
			else if (Tutorial.Instance.MainTutorial.IsPhase(TutorialPhase.Step8_ArrowFight))
			{
				Tutorial.Instance.ShowTutor(TutorText.TUTOR_GYM_STEP_7,
					() => { TutorGotoFight(); },
					null);
			}
		}
		else 
		{
			Character boxer = CharacterManager.CurrentCharacter();
			bool showTrainArrow = UIManager.Context.GetBool("ShowTrainingArrow");
			bool tooManyLoses = GameManager.Instance.Events.GetEventForCharacter(GameEvents.BoxerEvent.TOO_MANY_LOSES, boxer);
			bool injured = GameManager.Instance.Events.GetEventForCharacter(GameEvents.BoxerEvent.INJURED, boxer);
			
			if (injured)
			{
				GameManager.Instance.Events.ConsumeEvent(GameEvents.BoxerEvent.INJURED, boxer);
				Tutorial.Instance.ShowTutorDialog(GameActivities.BuildInjuredMessage(boxer), 0.25f);
			}
			else if (showTrainArrow && Singleton<TrainingManager>.Instance.GetNumPendingActivities() == 0)
			{
				// The flag is stored on the adapter so that OnCharacterSelected can hide the arrow
				// when the selection moves.
				_listAdapter[_currentSelection].showTrainArrow = true;
				TutorShowTrainingArrow(_currentSelection);
			}
			else if (tooManyLoses)
			{
				GameManager.Instance.Events.ConsumeEvent(GameEvents.BoxerEvent.TOO_MANY_LOSES, boxer);
				_listAdapter[_currentSelection].showEquipArrow = true;
				// The lambda reads _currentSelection when the hint callback runs, not when the
				// hint is shown.
				Tutorial.Instance.ShowHint(TutorText.HINT_BUY_ITEM, () => TutorShowEquipArrow(_currentSelection));
			}
			else
			{
				Tutorial.Instance.ShowHelpScreem(TutorText.HELP_BOXERS, false);
			}
		}
	}
	
	void TutorGotoFight() 
	{
		// Subscribes before starting the challenge. The handler removes itself on its first call,
		// so a later match does not load again through this screen.
		Singleton<ChallengeManager>.Instance.OnMatchStarted += HandleOnChallengeStarted;
		Singleton<ChallengeManager>.Instance.StartTutorialChallenge();
	}

	void HandleOnChallengeStarted (Challenge challenge)
	{
		Singleton<ChallengeManager>.Instance.OnMatchStarted -= HandleOnChallengeStarted;
		GetComponent<MatchLoader>().StartChallengeMatch(challenge);
	}
	
	void TutorShowEquipArrow(int item)
	{
		// Child index equals slot index. The equip button is looked up by its path inside the
		// panel.
		Transform panel = scrollList.GetChild(item);
		Tutorial.Instance.EnableTutorialArrow("SmallRightArrow", true);
		Tutorial.Instance.SetArrowTarget("SmallRightArrow", panel.transform.FindChild("BC_FullSlot/ibtn_equip"));
		_listAdapter[item].showEquipArrow = true;
	}
	
	void TutorShowTrainingArrow(int item)
	{
		Transform panel = scrollList.GetChild(item);
		Tutorial.Instance.EnableTutorialArrow("ItemArrow", true);
		Tutorial.Instance.SetArrowTarget("ItemArrow", panel.FindChild("BC_FullSlot/ibtn_train"));
		_listAdapter[item].showTrainArrow = true;
	}
	
	private void RefreshCharacters()
	{
		CharacterList characters = Singleton<CharacterManager>.Instance.Characters;
		Character selectedCharacter = CharacterManager.CurrentCharacter();
		int gymCapacity = Singleton<PlayerData>.Instance.GymSlotCount;
		int size = characters.Count;
		bool unlockingSlots = Singleton<PlayerData>.Instance.Features.IsUnlocked(GameFeature.MARKET);
		BoxerSlots slots = GameDatabase.Instance.BoxerSlotsConfig;
		
		//Rebuild adapters
		if (_listAdapter.Count == 0)
		{
			for (int i = 0; i < slots.numSlots; i++)
			{
				_listAdapter.Add(new BoxerData(i, slots.slotParams[i].locked, slots.slotParams[i].coins, slots.slotParams[i].gems));
			}
		}
		
		// Stays 0 if no character matches the selected one.
		_currentSelection = 0;
		
		// A focus character placed in the UI context overrides the current character.
		Character focus = UIManager.Context.GetObject<Character>("BoxerSeleFocus");		
		if (focus != null)
		{
			selectedCharacter = focus;
		}
		
		// Characters fill slots 0 to size-1 in list order, so size must not exceed the adapter
		// count. Example: with numSlots 6, 2 characters and GymSlotCount 4, slots 0–1 hold boxers,
		// 2–3 are empty and unlocked, and 4–5 are locked, with slot 4 marked next to unlock when
		// the market feature is unlocked.
		for (int i=0; i<size; i++)
		{
			Character item = characters.Get(i);
			BoxerData data = _listAdapter[i];
			
			data.character = item;
			data.injured = item.Injured;
			if (data.character == selectedCharacter)
			{
				data.current = true;
				_currentSelection = i;
			}
			else
			{
				data.current = false;
			}
			data.unlockPrice = VirtualCurrency.Zero;
			data.showEquipArrow = false;
			data.showTrainArrow = false;
			data.statsPressed = false;
			data.nextToUnlock = false;
		}
		
		// Slots the player owns but has no boxer in.
		for (int i=size; i<gymCapacity; i++)
		{
			BoxerData data = _listAdapter[i];
			data.unlockPrice = VirtualCurrency.Zero;
			data.slotLocked = false;
			data.nextToUnlock = false;
			data.SetEmpty();
		}
		
		// Locked slots. Only the first one, at index gymCapacity, can be flagged as next to
		// unlock.
		for (int i=gymCapacity; i<slots.numSlots; i++)
		{
			BoxerData data = _listAdapter[i];
			data.slotLocked = true;
			data.nextToUnlock = unlockingSlots && i == gymCapacity;
			data.SetEmpty();
		}
		
		// Pushes each adapter to the panel with the same index.
		for (int i=0; i<_listAdapter.Count; i++)
		{
			scrollList.GetChild(i).GetComponent<CharacterSelectionItem>().RefreshData(_listAdapter[i]);
		}

		bool go_to_empty_slot = UIManager.Context.GetBool("BoxerSelFreeSlotMode");

		// Free-slot mode centers on the player's first free slot instead of the selection, and
		// only when GymSlotCount is below the panel count.
		if (go_to_empty_slot && Singleton<PlayerData>.Instance.GymSlotCount < scrollList.childCount)
		{
			Transform freeSlot = scrollList.GetChild(Singleton<PlayerData>.Instance.FirstFreeSlot);
			scrollList.GetComponent<UICenterOnChild>().Recenter(freeSlot.gameObject, true);
		}
		else 
		{
			Transform target = scrollList.GetChild(_currentSelection);
			scrollList.GetComponent<UICenterOnChild>().Recenter(target.gameObject, true);
		}
		// Runs last, because it indexes _listAdapter with the _currentSelection computed above.
		ShowTutor();
	}
	
	private void RefreshTrainingSpinner()
	{
		// Reads the data of whichever panel the list is centered on.
		GameObject item = scrollList.GetComponent<UICenterOnChild>().centeredObject;
		BoxerData data = item.GetComponent<CharacterSelectionItem>().data;
		stage.GetComponent<Character3DSelection>().UpdateBoxerAnim();
			
		// For an empty slot the spinner is left as it was.
		if (data.character != null)
		{
			if (data.character.IsTraining())
			{
				trainingSpinner.gameObject.SetActive(true);
				trainingSpinner.GetComponent<AttachToObject>().target = item.transform;
			}
			else 
			{
				trainingSpinner.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// The character passed to ChangeCharacter is null for empty slots. The spinner and injury
	/// marker are only updated when the centered slot holds a character.
	/// </summary>
	private void OnSelectionChanged ()
	{
		GameObject item = scrollList.GetComponent<UICenterOnChild>().centeredObject;
		BoxerData data = item.GetComponent<CharacterSelectionItem>().data;
		stage.GetComponent<Character3DSelection>().ChangeCharacter(data.character);
		
		if (data.character != null)
		{
			if (data.character.IsTraining())
			{
				trainingSpinner.gameObject.SetActive(true);
				trainingSpinner.GetComponent<AttachToObject>().target = item.transform;
			}
			else 
			{
				trainingSpinner.gameObject.SetActive(false);
			}
			
			if (data.injured)
			{
				injuryObject.gameObject.SetActive(true);
				injuryObject.GetComponent<AttachToObject>().target = item.transform;
				// The injury component is given the panel object it attaches to.
				injuryObject.GetComponent<CharacterInjured>().item = item;
			}
			else 
			{
				injuryObject.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Clears the selection state and any tutorial arrows of the previous slot, then marks the new
	/// one. slotNumber can serve as the new index because each adapter was created with its list
	/// index.
	/// </summary>
	private void OnCharacterSelected(GameObject item)
	{
		BoxerData data = item.GetComponent<CharacterSelectionItem>().data;
		
		if (_listAdapter[_currentSelection] != null)
		{
			_listAdapter[_currentSelection].current = false;
			_listAdapter[_currentSelection].statsPressed = false;
			
			if (_listAdapter[_currentSelection].showTrainArrow)
			{
				Tutorial.Instance.EnableTutorialArrow("ItemArrow", false);
			}
			if (_listAdapter[_currentSelection].showEquipArrow)
			{
				Tutorial.Instance.EnableTutorialArrow("SmallRightArrow", false);
			}
			
			_listAdapter[_currentSelection].showTrainArrow = false;
			_listAdapter[_currentSelection].showEquipArrow = false;
		}
		
		data.current = true;
		data.statsPressed = false;
		_currentSelection = data.slotNumber;
		
		// Refreshes every panel's state before the new current character is set.
		RefreshAllItems();
		CharacterManager.SetCurrent(data.character);
		
		Analytics.SendDesignEvent(Analytics.EventArea.GP, "BOXER", "Select");
	}

	private void RefreshAllItems()
	{
		foreach (Transform panel in scrollList)
		{
			panel.GetComponent<CharacterSelectionItem>().RefreshState();
		}
	}
	
	private void OnCharacterEquip(GameObject item)
	{
		Analytics.SendDesignEvent(Analytics.EventArea.GP, "BOXER", "Equip");
		UIManager.ShowView(equipView, UIManager.OpenMode.SubPanel);
	}
	
	/// <summary>
	/// Checks run in order: training locked (only when no training is running), then a running
	/// challenge, and only then is the training view opened.
	/// </summary>
	private void OnCharacterTraining(GameObject item)
	{
		Character boxer = CharacterManager.CurrentCharacter();
		if (!boxer.HasRunningTraining() && boxer.HasTrainingLocked())
		{
			UIManager.ShowLocalizedAlert("TXT_training_locked", null, "OnDialogClosed");
		}
		else if (Singleton<ChallengeManager>.Instance.HasRunningChallenge(boxer))
		{
			UIManager.ShowLocalizedAlert("TXT_alert_training_disabled", null, "OnDialogClosed");
		}
		else 
		{
			Analytics.SendDesignEvent(Analytics.EventArea.GP, "BOXER", "Training");
			UIManager.ShowView(trainingView, UIManager.OpenMode.SubPanel);
		}
	}
	
	private void OnGotoMarket(GameObject item)
	{
		Analytics.SendDesignEvent(Analytics.EventArea.GP, "BOXER", "SlotGotoMarket");
		MainMenu.GetInstance().GoToMarket();
	}
	
	private void OnHealNow(GameObject item)
	{
		BoxerData data = item.GetComponent<CharacterSelectionItem>().data;
		quickHeal.QuickHeal(data.character);
	}
	
	private void OnBuySlot(GameObject item)
	{
		CharacterSelectionItem slot = item.GetComponent<CharacterSelectionItem>();
		_unlockingSlot = slot.data;
		
		// The purchase prompt calls SendBuySlotRequest on success. Until then the chosen slot
		// waits in _unlockingSlot.
		GameActivities.BeginPurchase(_unlockingSlot.unlockPrice, SendBuySlotRequest);
	}
	
	private void SendBuySlotRequest()
	{
		// Sends the slot number and the price last confirmed by the purchase flow.
		ChallengeCommand cmd = new ChallengeCommand(HttpVerb.Post, "/me/slots");
		cmd.SetArg("slot", _unlockingSlot.slotNumber);
		cmd.SetArg("cost.coins", GameActivities.LastPrice.coins);
		cmd.SetArg("cost.gems", GameActivities.LastPrice.gems);
		cmd.OnComplete += OnBuySlotComplete;
		cmd.Send();
	}
	
	/// <summary>
	/// Applies the server balance, unlocks the slot locally, and moves the next-to-unlock flag to
	/// the adapter at the new GymSlotCount if slots remain. Example: with 6 slots and a count of 5
	/// after unlocking, slot 5 is flagged.
	/// </summary>
	private void OnBuySlotComplete(AsyncCommand cmd)
	{
		JsonObject result = cmd.GetJsonObject();
		ServerBalance balance = ServerBalance.ParseFromJSON(result);
		GameActivities.ApplyPriceCost("Slot", _unlockingSlot.slotNumber.ToString(), balance);
		Singleton<PlayerData>.Instance.UnlockSlot(GameDatabase.Instance.BoxerSlotsConfig.numSlots);
		_unlockingSlot.slotLocked = false;
		_unlockingSlot.nextToUnlock = false;
		
		BoxerSlots slots = GameDatabase.Instance.BoxerSlotsConfig;
		if (Singleton<PlayerData>.Instance.GymSlotCount < slots.numSlots)
		{
			_listAdapter[Singleton<PlayerData>.Instance.GymSlotCount].nextToUnlock = true;
		}
		
		_unlockingSlot = null;
		
		Analytics.SendValueEvent(Analytics.EventArea.GP, "BOXER", "SlotBuy");
		
		// Only refreshes panel state from the existing adapters. The adapters are not rebuilt.
		RefreshAllItems();
	}
	
	#endregion
}
