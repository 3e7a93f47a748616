using UnityEngine;
using System.Collections.Specialized; // access BitVector32

/*
 * The Navigation Menubar Class
 * 
 * There are several types of menu button types. There are tab buttons with visibility
 * conditions and feature locked tabs.
 * 
 * The menu bar can be in two modes: normal mode, and tutoria mode. In tutorial mode all buttons 
 * are turned off. In normal mode the conditional buttons and tutorial locks are updated according to 
 * game state. 
 * 
 */

public class Menubar : MonoBehaviour, EventPublisher.Listener {

	public GameObject menu1;

	public Transform activeTab;
	public GameObject deco;

	private GameObject activeMenu{
		get { return menu1;}
	}

	private bool hidden = false;
	
	public bool IsHidden{
		get{ return hidden;}
	}

	private Mode mode;
	public enum Mode{
		TUTORIAL,
		NORMAL
	}

	/// <summary>
	/// One bit per tab, indexed by sibling position, so at most 32 tabs.
	/// </summary>
	private BitVector32 activeButtons;
	private System.Collections.Generic.List<Color> widgetColors;

	/// <summary>
	/// Mode is picked before Start so the first UpdateStatus already respects the tutorial lock.
	/// </summary>
	void Awake(){
		activeButtons = new BitVector32(0);
		if(Singleton<PlayerData>.Instance.Tutorial.Completed){
			mode = Mode.NORMAL;
		} else {
			mode = Mode.TUTORIAL;
		}
	}
	#region Mono Behaviour API
	void Start(){
		UIManager.Instance.RegisterMenuBar(gameObject);
		EventPublisher.Register(this, 
		                        GameEvent.CHARACTER_BOUGTH,
		                        GameEvent.CHARACTER_SELECTION_CHANGED,
								GameEvent.CHARACTER_ON_SALE,
								GameEvent.CHARACTER_HEALED,
								GameEvent.TUTORIAL_STATE_CHANGED
		                        );
		UpdateStatus();
	}

	/// <summary>
	/// Clears the UIManager registration so it does not keep this destroyed bar.
	/// </summary>
	void OnDestroy(){
		UIManager.Instance.RegisterMenuBar(null);
		EventPublisher.Unregister(this);
	}

	public void Hide(bool hide){
		hidden= hide;
		if( hide ){
			HideMenu();
		}else{
			ShowMenu();
		}
	}

    public void ActivateTab( string tabName ){
        if (activeTab != null) { // swap active button
            if (activeTab.name == tabName ) {
                return;
            }
            UpdateTabState( activeTab, false );
        }
        // A missing tab is only logged; the following lines then throw on the null tab.
        Transform tab = activeMenu.transform.FindChild(tabName);
        if (tab == null) {
            DbgUtil.Error("tab " + tabName + " not found");
        }
        activeTab = tab;
        UpdateTabState( tab, true );
        activeTab.GetComponent<ActivateScreen>().Activate();
    }

    /// <summary>
    /// Marks a tab selected without deselecting the previous one or activating its screen.
    /// </summary>
    public void SetTabActive(string tabName)
    {
        Transform tab = activeMenu.transform.FindChild(tabName);
        activeTab = tab;
        UpdateTabState(tab, true);
    }

    // on navigation bar button click
	private void OnButtonActivated(GameObject button){
		Transform tab= button.transform.parent;
		// Clicking the already active tab skips deselecting but still reactivates its screen.
		if( activeTab != null && activeTab != tab) {
			UpdateTabState(activeTab, false);
		}
		UpdateTabState(tab, true);

		activeTab = tab;
		activeTab.GetComponent<ActivateScreen>().Activate();
		// stop button animation once the tab is activated
		ButtonAnim tabAnim = activeTab.GetComponent<ButtonAnim>();
		if( tabAnim){
			tabAnim.StopAnim();
		}
	}

	/// <summary>
	/// Ignored while the menu is hidden.
	/// </summary>
	public void EnableTab(string tabName, bool enable) {
		if( activeMenu.activeSelf ) {
			Transform tab = activeMenu.transform.FindChild(tabName);
			tab.GetComponent<ButtonActiveCondtion>().UpdateButtonComponents(enable);
		}
	}

	public void EnableTabs(bool activate){
		if( activeMenu.activeSelf ) {
			foreach( Transform tab in activeMenu.transform ){
				// The active tab is left as is; activating re-queries each other tab's condition
				// rather than forcing it on.
				if( tab != activeTab ){
					if( activate){
						tab.GetComponent<ButtonActiveCondtion>().QueryConditon();
					} else {
						tab.GetComponent<ButtonActiveCondtion>().UpdateButtonComponents(false);
					}
				}
			}
		}
	}
    // tutorial lock the menubar
	public void SetTutorialMode(bool keepCurrentSelection){
		mode= Mode.TUTORIAL;
		foreach( Transform tab in activeMenu.transform ){
			// With keepCurrentSelection the active tab stays usable while all others are locked.
			if( !keepCurrentSelection || (tab != activeTab) ){
				tab.GetComponent<ButtonActiveCondtion>().UpdateButtonComponents(false);
			}
		}
	}

    // normal temporary menubar
	public void SetNormalMode(){
		mode= Mode.NORMAL;
		UpdateStatus();
	}
	
    // unlock tab and play animation to draw player attention
	public void PlayUnlockTabAnim(string tabName){
		Transform tab= activeMenu.transform.FindChild(tabName);
		tab.GetComponent<FeatureLockCondition>().QueryConditon();
		tab.GetComponent<ButtonAnim>().StartAnim();
	}

	public void PlayButtonAnim(string tabName) {
		Transform tab = activeMenu.transform.FindChild(tabName);
		tab.GetComponent<ButtonAnim>().StartAnim();
	}
	#endregion

	/// <summary>
	/// The bit is recorded even while hidden, but button visuals and notes change only when the
	/// menu is visible.
	/// </summary>
	private void UpdateTabState( Transform tab, bool activate ){
		activeButtons[tab.GetSiblingIndex()]=activate;
		if( activeMenu.activeSelf){
			// set current onbits
			tab.GetComponentInChildren<UIImageButtonEx>().SetToggleState(activate);
			
			// enable notify only for the other buttons not the active one
			Transform note= tab.FindChild("note");
			if( note != null){
				// The badge is shown only on inactive tabs.
				note.GetComponent<Notifications>().Toggle(!activate);
			}
		}
    }

	#region event handling
	public void OnPublisherEvent(GameEvent eventMask, params object[] param){
		// Only a completed tutorial switches back to normal here; events during the tutorial are
		// otherwise ignored.
		if( eventMask ==  GameEvent.TUTORIAL_STATE_CHANGED){
			if( Singleton<PlayerData>.Instance.Tutorial.Completed){
				mode = Mode.NORMAL;
			}
		}
		if( mode == Mode.NORMAL){
			UpdateStatus();
		}
	}
	#endregion

	private void UpdateConditionalTabs(){
		if( activeMenu.activeSelf && mode == Mode.NORMAL){
			foreach( Transform tab in activeMenu.transform){
				UpdateTabState(tab, tab == activeTab);
				ButtonActiveCondtion bc= tab.GetComponent<ButtonActiveCondtion>();
				bc.QueryConditon();
			}
		}
	}

	/// <summary>
	/// Assumes tab_betting and tab_market exist with a FeatureLockCondition; runs in both modes so
	/// feature locks apply during the tutorial too.
	/// </summary>
	private void UpdateLockedFeatures(){
		if( activeMenu.activeSelf ){
			Transform tabBetting= activeMenu.transform.FindChild("tab_betting");
			Transform tabMarket= activeMenu.transform.FindChild("tab_market");
			// disable feature tabs
			tabBetting.GetComponent<FeatureLockCondition>().QueryConditon();
			tabMarket.GetComponent<FeatureLockCondition>().QueryConditon();
		}
		
	}

	private void UpdateAllNotes(){
		if( activeMenu.activeSelf){
			foreach( Transform tab in activeMenu.transform ){
				Transform child= tab.FindChild("note");
				if( child != null){
					child.GetComponent<Notifications>().RefreshNote();
				}
			}
		}
	}



	#region UIMessage listener
	private void OnPanelOpened(GameObject panel){
		// Hidden when a panel opens that can go back; an explicit Hide is kept by checking hidden.
		if( UIManager.Instance.CanGoBack() && activeMenu.activeSelf && !hidden ){
			HideMenu();
		}
	}
	
	private void OnPanelClosed(GameObject panel){
		// Shown again once back navigation is no longer possible, unless explicitly hidden.
		if( !UIManager.Instance.CanGoBack() && !activeMenu.activeSelf && !hidden ){
			ShowMenu();
		}

	}

	#endregion

	#region navigation bar visibility methods
	private void HideMenu(){
		activeMenu.SetActive(false);
		deco.SetActive(false);
	}

	private void ShowMenu(){
		// updating the active status will take effect next frame (after current activate() function completes
		if( !activeMenu.activeSelf ){
			activeMenu.SetActive( true);
			deco.SetActive(true);
		}
		UpdateStatus();
	}
	#endregion
	
	#region helper - update tabs states
	/// <summary>
	/// Tutorial mode locks every tab except the active one even when hidden; normal mode updates
	/// only while the menu is visible.
	/// </summary>
	private void UpdateStatus(){
		if( mode == Mode.TUTORIAL){
			// disable all menubar components (access buttons and content)
			EnableTabs(false);
			UpdateLockedFeatures();
			return;
		}
		// mode == Mode.NORMAL
		if( !activeMenu.activeSelf){
			return; // no update if menu nor visible
		}
		UpdateConditionalTabs();
		UpdateLockedFeatures();
		UpdateAllNotes();
	}
	#endregion

}
