/*
 * Acts as a persistent singleton UI controller. Static entry points wrap each request in a
 * UICommand and enqueue it. Update runs one queued command per frame and keeps NGUI camera input
 * off while commands remain. The commands call private routines that keep a history stack of
 * panels and views plus a separate popup stack. They activate screens through a coroutine that
 * holds the shared input lock, and they send OnPanelOpened and OnPanelClosed to registered
 * listener objects. Three SharedControl counters (spinner, black overlay, input lock) are bound to
 * their callbacks in Awake, which must also run before any static method because it assigns the
 * instance.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// UI Center manager
/// </summary>
public class UIManager : MonoBehaviour 
{
	/// <summary>
	/// UIOpenPanel.Execute picks a routine by mode: Panel unwinds history down to an ancestor and
	/// pushes, SubPanel hides the top but keeps it in history, View only activates the object
	/// without touching history, and SubView replaces the top history entry.
	/// </summary>
	public enum OpenMode
	{
		Panel,
		SubPanel,
		View,
		SubView,
	}

	public const float TOPMOST_ZOFFSET = -300;
	/// <summary>
	/// Base local z for instantiated popups; OpenPopup subtracts 20 per popup already stacked, so
	/// with two open a third sits at -150 - 40 = -190.
	/// </summary>
	public const float DIALOG_BASE_ZOFFSET = -150;
	
	/// <summary>
	/// Seconds of unscaled time ActivateDelayed waits before activating; ShowView and every popup
	/// use it, but UIOpenPanel only reads it in View mode.
	/// </summary>
	public const float DEFAULT_DELAY = 0.1f;

    // prefabs
    public GameObject dialogAlert;
    /// <summary>
    /// Shown and hidden by ShowSpinner, and forced off by ResetControls.
    /// </summary>
    public GameObject uiSpinner;
    /// <summary>
    /// Must have a child named "black_bg", which EnableCameraEffect toggles.
    /// </summary>
    public GameObject Top_UI;
    /// <summary>
    /// Must carry a MainLoadingScreen component; its activeSelf is the state tested by
    /// Show/HideLoadingScreen and IsLoadingScreenActive.
    /// </summary>
    public GameObject loadingScreen;

    // private 
    UIHistory _history = null;	
    //players context info
	DataObject _menuContext = null;
    // popup history
    Stack<GameObject> _popupStack = null;
    //dynamic entities
    GameObject _centerAnchor = null; 
    /// <summary>
    /// While registered, the menu bar is also in _eventListeners and so receives panel open/close
    /// messages.
    /// </summary>
    GameObject _menuBar = null;
	//current ui roots
	GameObject _currentRoot = null;
    /// <summary>
    /// Set in Start to the "TopUI" child; dialogs are parented here, while popups go under the
    /// tagged UI root.
    /// </summary>
    GameObject _currentTopRoot = null;

	/// <summary>
	/// These counters get their OnActivateControl callbacks in Awake, and OnDestroy clears them.
	/// </summary>
	SharedControl _spinnerControl = null;
	SharedControl _effectControl = null;
	SharedControl _inputControl = null;

    bool _backStarted = false;

    /// <summary>
    /// Receivers of OnPanelOpened/OnPanelClosed; AddEvenListener does not check for duplicates, so
    /// an object added twice is messaged twice.
    /// </summary>
    private List<GameObject> _eventListeners = new List<GameObject>();

    /// <summary>
    /// Exposes the live history object, not a copy made here.
    /// </summary>
    public UIHistory menuStack { get { return _history; } }

    /// <summary>
    /// Name of the entry one below the top, the screen the current one was opened over; null with
    /// fewer than two entries.
    /// </summary>
    public string From
    {
        get
        {
            if (_history.Count > 1)
                return _history.GetBack(1).name;

            return null;
        }
    }

    /// <summary>
    /// Name of the top history entry, or null when history is empty.
    /// </summary>
    public string CurrentPanel
    {
        get
        {
            if (_history.Count >= 1)
                return _history.GetTop().name;

            return null;
        }
    }
	
	/// <summary>
	/// Pushed when a ChallengeClient command starts and popped when it completes, so it counts
	/// overlapping requests.
	/// </summary>
	public SharedControl Spinner {get { return _spinnerControl; }}
	public SharedControl BlackEffect { get { return _effectControl; } }
	public SharedControl InputControl {get {return _inputControl;}}

    #region ObjectLifeCycle
    /// <summary>
	/// Gets called by Unity
	/// </summary>
	void Awake()
	{
        // The manager outlives scene loads, so its queue, history and context persist across
        // scenes.
        DontDestroyOnLoad(gameObject);
		
		// Every static entry point dereferences instance, so calling one before this Awake throws
		// a NullReferenceException.
		instance = this;
        _menuBar = null;			
		
		// stack with false caching
		_history = new UIHistory(16);
		
		_menuContext = new DataObject();

        _popupStack = new Stack<GameObject>(4);

        _uiCommands = new Queue<UICommand>(5);		
        _spinner = new UISpinner();

        _spinnerControl = new SharedControl();
        _effectControl = new SharedControl();
        _inputControl = new SharedControl();
		// The spinner callback also pushes or pops the input lock, so showing the spinner blocks
		// UI input as well.
		_spinnerControl.OnActivateControl = ShowSpinner;
		_inputControl.OnActivateControl = DisableInput;
		_effectControl.OnActivateControl = this.EnableCameraEffect;

		_currentRoot = null;
        _currentTopRoot = null;
	}
	
	/// <summary>
	/// Gets called by Unity
	/// </summary>
	void Start()
	{
		// Start runs after every Awake in the scene, so the client is found if present; without
		// one the spinner is never driven by client commands.
		var client = FindObjectOfType(typeof(ChallengeClient)) as ChallengeClient;		
        if (client != null)
        {
            client.CommandStarted += HandleClientCommandStarted;
            client.CommandCompletion += HandleClientCommandCompletion;
        }     

		// A missing "TopUI" child makes FindChild return null and the .gameObject access throw.
		_currentTopRoot = transform.FindChild("TopUI").gameObject;
	}

    void OnDestroy()
    {
       	// Detaching the callbacks keeps later counter changes from calling into this destroyed
       	// manager.
       	_inputControl.OnActivateControl = null;
		_spinnerControl.OnActivateControl = null;
		_effectControl.OnActivateControl = null;
    }
    #endregion

    /// <summary>
    /// Filled by the static entry points and Back, drained one command per frame in Update.
    /// </summary>
    private Queue<UICommand> _uiCommands;
    private UISpinner _spinner;

    /// <summary>
    /// A deferred UI request: each static call builds a subclass holding its arguments, and Update
    /// calls Execute later against the stored manager.
    /// </summary>
    abstract class UICommand
    {
        protected UIManager mThis;
        public abstract void Execute();

        public UICommand() { mThis = null; }
        protected UICommand(UIManager uiManager)
        {
            mThis = uiManager;
        }
    }

    /// <summary>
    /// Only Panel mode reads mAncestor and only View mode reads mDelay; the other modes activate
    /// with no delay.
    /// </summary>
    class UIOpenPanel : UICommand
    {
        private GameObject mPanel;
        private GameObject mAncestor;
        private OpenMode mMode;
        private float mDelay;

        public UIOpenPanel(UIManager uiManager, GameObject panel, OpenMode mode, GameObject ancestor, float delay)
            : base(uiManager)
        {
            mPanel = panel;
            mAncestor = ancestor;
            mMode = mode;
			mDelay = delay;
        }

        public override void Execute()
        {
			if (mMode == OpenMode.Panel)
			{
	            mThis.OpenPanel(mPanel, mAncestor);
			}
			else if (mMode == OpenMode.SubPanel)
			{
	            mThis.OpenSubPanel(mPanel);
			}
			else if (mMode == OpenMode.View)
			{
                mThis.ActivateView(mPanel, false, mDelay);
			}
			else if (mMode == OpenMode.SubView)
			{
	            mThis.OpenView(mPanel);
			}
        }
    }

    /// <summary>
    /// ShowStack always passes clear as true.
    /// </summary>
    class UIOpenStack : UICommand
    {
        private GameObject[] mViews;
        private bool mClear;

        public UIOpenStack(UIManager uiManager, GameObject[] views, bool clear)
            : base(uiManager)
        {
            mViews = views;
            mClear = clear;
        }

        public override void Execute()
        {
            mThis.ActivateWithParents(mViews, mClear);
        }
    }

    /// <summary>
    /// Runs ChangeView as a coroutine, so its steps happen on later frames while the queue keeps
    /// draining other commands.
    /// </summary>
    class UIChangeView : UICommand
    {
        private GameObject mView;
        private GameObject mPrevView;

        public UIChangeView(UIManager uiManager, GameObject current, GameObject next)
            : base(uiManager)
        {
            mPrevView = current;
            mView = next;
        }

        public override void Execute()
        {
            mThis.StartCoroutine(mThis.ChangeView(mPrevView, mView));
        }
    }

    /// <summary>
    /// With the panel flag the close goes through history; without it the view is only hidden via
    /// ExitView and history is left as it is.
    /// </summary>
    class UIClosePanel : UICommand
    {
        private GameObject mView;
        private bool mClosePanel;

        public UIClosePanel(UIManager uiManager, GameObject view, bool panel)
            : base(uiManager)
        {
            mView = view;
            mClosePanel = panel;
        }

        public override void Execute()
        {
			if(mClosePanel)
			{
                mThis.InternalClosePanel(mView);
			}
			else
			{
				mThis.ExitView(mView);
			}
        }
    }

    /// <summary>
    /// Popups go under the tagged UI root; onInit receives the object actually shown, either the
    /// new instance or the prefab itself.
    /// </summary>
    class UIShowPopup : UICommand
    {
        private Action<GameObject> mOnInit;
        private GameObject mPrefab;
        private bool mInstance;

        public UIShowPopup(UIManager uiManager, GameObject prefab, bool instantiate, Action<GameObject> onInit) : base(uiManager)
        {
            mPrefab = prefab;
            mOnInit = onInit;
            mInstance = instantiate;
        }

        public override void Execute()
        {
            Transform topRoot = mThis.GetUIRoot().transform;
            // onInit runs before the popup is active, since OpenPopup starts a delayed activation,
            // and also runs when the prefab was already the top popup.
            var obj = mThis.OpenPopup(mPrefab, topRoot, mInstance);
            if (mOnInit != null)
                mOnInit(obj);
        }
    }

    /// <summary>
    /// Without a prefab the shared dialogAlert object is shown in place; with one, a new instance
    /// is made and marked DestroyOnClose so closing removes it.
    /// </summary>
    class UIShowDialog : UICommand
    {
        private UIDialogParams mParams;
        private GameObject mPrefab;

        public UIShowDialog(UIManager uiManager, UIDialogParams dialogParams, GameObject prefab = null) :
                base(uiManager)
        {
            mParams = dialogParams;
            mPrefab = prefab;
        }

        public override void Execute()
        {
            Transform topRoot = mThis.GetTopRoot().transform;
            if(mPrefab == null)
            {
                // If dialogAlert is already the top popup, OpenPopup returns it without another
                // push, and SetParams replaces the parameters it was showing.
                var obj = mThis.OpenPopup(mThis.dialogAlert, topRoot, false);
                obj.GetComponent<UIDialog>().SetParams(mParams);
            }
            else
            {
                var obj = mThis.OpenPopup(mPrefab, topRoot, true);
                obj.GetComponent<UIDialog>().SetParams(mParams);
                obj.GetComponent<UIDialog>().DestroyOnClose = true;
            }
        }
    }

    /// <summary>
    /// The flag chooses between destroying the closed popup and just deactivating it.
    /// </summary>
    class UIClosePopup : UICommand
    {
        private bool mDestroyPanel;

        public UIClosePopup(UIManager uiManager, bool destroyPanel) 
            : base(uiManager)
        {
            mDestroyPanel = destroyPanel;
        }

        public override void Execute()
        {
            mThis.InternalClosePopup(mDestroyPanel);
        }
    }

    /// <summary>
    /// Back enqueues this only when history holds at least mCount entries.
    /// </summary>
    class UIBack : UICommand
    {
        private int mCount;

        public UIBack(UIManager uiManager, int count)
            : base(uiManager)
        {
            mCount = count;
        }

        public override void Execute()
        {
            mThis.GoBack(mCount);
        }
    }

    /// <summary>
    /// Runs at most one command per frame. Example: three queued commands disable input in the
    /// first frame, and the third frame runs the last one and re-enables input in that same frame.
    /// Delayed activations started by those commands hold their own lock through _inputControl.
    /// </summary>
    void Update()
    {
        // Input is turned off before Execute runs, so clicks cannot reach screens while a command
        // is mid-change.
        if (_uiCommands.Count > 0)
        {
            if (UICamera.inputEnabled == true)
            {
                UICamera.inputEnabled = false;
            }
        }

        if (_uiCommands.Count > 0)
        {
            UICommand cmd = _uiCommands.Dequeue();
            cmd.Execute();
        }

        // Checked after Execute, so input comes back in the frame the last command ran, not one
        // frame later.
        if (_uiCommands.Count == 0)
        {
            if (UICamera.inputEnabled == false)
            {
                UICamera.inputEnabled = true;
            }
        }
    }

    #region CommandCallbacks
    void HandleClientCommandCompletion(AsyncCommand command)
    {
        _spinnerControl.Pop();
    }

    /// <summary>
    /// Each started command pushes once and each completion pops once, so the spinner stays while
    /// any client command is pending.
    /// </summary>
    void HandleClientCommandStarted(AsyncCommand command)
    {
        _spinnerControl.Push();
    }
    #endregion

    /// <summary>
    /// Caches the object tagged "UI_Root"; once Unity destroys it on a scene change, the cached
    /// reference compares equal to null and the lookup runs again. The lookup itself returns null
    /// when nothing carries the tag.
    /// </summary>
    GameObject GetUIRoot()
    {
        if (_currentRoot != null)
		{
			return _currentRoot;
		}
			
		_currentRoot = GameObject.FindGameObjectWithTag("UI_Root");
		return _currentRoot;
    }

    /// <summary>
    /// Returns whatever Start found, so it is null before Start has run.
    /// </summary>
    GameObject GetTopRoot()
    {
        return _currentTopRoot;
    }
	
    #region CreateInstance
    private static UIManager instance;    
    /// <summary>
    /// Adding the component runs Awake, which sets instance; the public prefab fields on such an
    /// object stay unassigned.
    /// </summary>
    public static void CreateInstance()
    {
        new GameObject("UIManager", typeof(UIManager));
    }

    /// <summary>
    /// Singleton Instance.
    /// </summary>
    public static UIManager Instance
    {
        get
        {
            return instance;
        }
    }
    #endregion

    /// <summary>
    /// The text argument is a key passed to TextManager, not the message itself.
    /// </summary>
    public static void ShowLocalizedAlert(string text, object notifyOnClose = null, string notifyMethod = "OnDialogClosed")
    {
        string localizedText = TextManager.GetText(text);
        ShowAlert(localizedText, notifyOnClose, notifyMethod);
    }

    /// <summary>
    /// notifyMethod is only used when notifyOnClose is non-null; otherwise the alert has no close
    /// callback.
    /// </summary>
    public static void ShowAlert(string message, object notifyOnClose = null, string notifyMethod = "OnDialogClosed")
    {
        UIDialogParams dialogParams = new UIDialogParams();
        dialogParams.InitializeAlert(message);		
		if(notifyOnClose != null)
		{
			dialogParams.onClosedCallback = notifyMethod;
			dialogParams.target = notifyOnClose;
		}
		
        // Nothing appears until Update dequeues this, at the earliest in the next frame.
        instance._uiCommands.Enqueue(new UIShowDialog(instance, dialogParams));
    }

    public static void ShowDialog(GameObject dialogPrefab, UIDialogParams dialogParams)
    {		
        instance._uiCommands.Enqueue(new UIShowDialog(instance, dialogParams, dialogPrefab));
    }

    public static void ShowDialogMessage(UIDialogParams dialogParams)
    {		
        instance._uiCommands.Enqueue(new UIShowDialog(instance, dialogParams));
    }
	
    /// <summary>
    /// The confirm button label comes from the "TXT_confirm" text key.
    /// </summary>
    public static void ShowDialogMessage(string message, object receiver, string onConfirm,string onCancel = null)
    {
        UIDialogParams dialogParams = new UIDialogParams();
        string confirm = TextManager.GetText("TXT_confirm");
        dialogParams.InitializeAction(message, confirm, receiver, onConfirm, onCancel);
        instance._uiCommands.Enqueue(new UIShowDialog(instance, dialogParams));
    }
	
    public static void ShowActionDialog(string message, string action, object receiver, string onConfirm,string onCancel = null)
    {
        UIDialogParams dialogParams = new UIDialogParams();
        dialogParams.InitializeAction(message, action, receiver, onConfirm, onCancel);
        instance._uiCommands.Enqueue(new UIShowDialog(instance, dialogParams));
    }
	
    /// <summary>
    /// With an action, onAction goes in the confirm slot and onClosed in the cancel slot; without
    /// one, it is a plain alert that calls onClosed on the receiver. Both forms set showOwnedBG.
    /// </summary>
    public static void ShowErrorDialog(string message, string action, object receiver, string onClosed, string onAction = null)
    {
        UIDialogParams dialogParams = new UIDialogParams();
		if(action != null)
		{
        	dialogParams.InitializeAction(message, action, receiver, onAction, onClosed);
		}
		else
		{
			dialogParams.InitializeAlert(message);
			dialogParams.onClosedCallback = onClosed;
			dialogParams.target = receiver;
		}
		dialogParams.showOwnedBG = true;
        instance._uiCommands.Enqueue(new UIShowDialog(instance, dialogParams));
    }

    /// <summary>
    /// Always queues DEFAULT_DELAY, but only View mode uses it.
    /// </summary>
    public static void ShowView(GameObject view, OpenMode mode, GameObject commonAncestor = null)
    {
        instance._uiCommands.Enqueue(new UIOpenPanel(instance, view, mode, commonAncestor, DEFAULT_DELAY));
    }

    public static void ShowViewWithDelay(GameObject view, OpenMode mode, float delay, GameObject commonAncestor = null)
    {
        instance._uiCommands.Enqueue(new UIOpenPanel(instance, view, mode, commonAncestor, delay));
    }

    /// <summary>
    /// List the visible screen first and its parents after it toward the root; ShowStack(C, B, A)
    /// leaves history A, B, C with C on top.
    /// </summary>
    public static void ShowStack(params GameObject[] views)
    {
        instance._uiCommands.Enqueue(new UIOpenStack(instance, views, true));
    }

    public static void CloseTopView()
    {
        // A null panel makes InternalClosePanel pop whatever is on top.
        instance._uiCommands.Enqueue(new UIClosePanel(instance, null, true));
    }

    public static void ClosePanel(GameObject view)
    {
        instance._uiCommands.Enqueue(new UIClosePanel(instance, view, true));
    }

    public static void CloseView(GameObject view)
    {
        // Only hides the view through ExitView; the history stack is unchanged.
        instance._uiCommands.Enqueue(new UIClosePanel(instance, view, false));
    }

    public static void ClosePopup(bool destroyPanel = false)
    {
        instance._uiCommands.Enqueue(new UIClosePopup(instance, destroyPanel));
    }

    public static void ChangeStackedView(GameObject currentView, GameObject nextView)
    {
        instance._uiCommands.Enqueue(new UIChangeView(instance, currentView, nextView));
    }

	public static void ShowPopup(GameObject prefab, bool instantiate = false, Action<GameObject> onInit = null)
	{
        instance._uiCommands.Enqueue(new UIShowPopup(instance, prefab, instantiate, onInit));		
	}
    
    public static void CloseAll()
    {
        // Runs immediately rather than through the queue, so commands already queued still execute
        // afterwards against the emptied history.
        instance.CloseAllPanels();
    }
	
	/// <summary>
	/// Clears or sets the UI_Main bit in the camera's event mask; for layer 8 that is bit 1
	/// &lt;&lt; 8 = 256. The &amp; 31 keeps the shift inside an int's 0..31 range.
	/// </summary>
	private void DisableInput(bool disable)
	{
		int uiLayer = LayerMask.NameToLayer("UI_Main");
				
        UICamera uiCamera = UICamera.FindCameraForLayer(uiLayer);
		if(disable)
		{
	        uiCamera.eventReceiverMask &= ~(1 << (uiLayer & 31));			
		}
		else
		{
            uiCamera.eventReceiverMask |= (1 << (uiLayer & 31));
		}
	}
	
    /// <summary>
    /// Created once in Awake and never cleared by ResetHistory, so its data survives scene changes.
    /// </summary>
    public static DataObject Context { get { return instance._menuContext; } }

    /// <summary>
    /// Replacing the bar first removes the old one from the listeners; passing null only
    /// unregisters.
    /// </summary>
    public void RegisterMenuBar(GameObject menuBar)
    {
        if (_menuBar != null)
        {
			RemoveEvenListener(_menuBar);
        }

        _menuBar = menuBar;
        if (_menuBar != null)
        {
            AddEvenListener(menuBar);
        }
    }

    public void HideMenuBar(bool hide)
    {
        if (_menuBar != null)
        {
            // SendMessage with default options expects a "Hide" receiver on the bar.
            _menuBar.SendMessage("Hide", hide);
        }
    }

    public void EnableMenubar(bool enable)
    {
        if (_menuBar != null)
        {
            Menubar menuBar = _menuBar.GetComponent<Menubar>();
            menuBar.EnableTabs(enable);
        }
    }

    public Menubar GetMenuBar()
    {
        if (_menuBar != null)
        {
            return _menuBar.GetComponent<Menubar>();
        }

        return null;
    }
	
	public void ShowLoadingScreen(bool enableTips)
	{
		// Guarding on activeSelf means one Push per real show, matched by the single Pop in
		// HideLoadingScreen.
		if(!loadingScreen.activeSelf)
		{
			_inputControl.Push();
			loadingScreen.SetActive(true);
			loadingScreen.GetComponent<MainLoadingScreen>().ShowTips(enableTips);			
		}
	}
	
	public void HideLoadingScreen()
	{
		if(loadingScreen.activeSelf)
		{
			_inputControl.Pop();
			loadingScreen.SetActive(false);
			loadingScreen.GetComponent<MainLoadingScreen>().ShowTips(false);			
			// After hiding, every counter is reset, so spinner or input locks taken during loading
			// are dropped as well.
			ResetControls();
		}
	}

	public 	bool IsLoadingScreenActive
	{
		get
		{
			return loadingScreen.activeSelf;			
		}
	}

    /// <summary>
    /// True with two or more entries, the exact complement of TopLevel.
    /// </summary>
    public bool CanGoBack()
    {
        return _history.Count > 1;
    }

    public bool TopLevel()
    {
        return _history.Count <= 1;
    }

    public bool PopupShown()
    {
        return _popupStack.Count > 0; 
    }
    
    /// <summary>
    /// The path is relative to the tagged UI root; a miss is logged and null returned.
    /// </summary>
    public static GameObject Find(string path)
    {
        GameObject uiRoot = instance.GetUIRoot();
        Transform foundView = uiRoot.transform.FindChild(path);
        if (foundView != null)
            return foundView.gameObject;

        DbgUtil.Error("{0} not found", path);
        return null;
    }

    /// <summary>
    /// StartCoroutine runs the coroutine until its first yield, so with delay 0 activation
    /// completes inside this call; a positive delay defers it to later frames.
    /// </summary>
    private void ActivateView(GameObject view, bool notifyOpened, float delay = 0)
    {
		StartCoroutine(ActivateDelayed(view, notifyOpened, delay));
    }

    /// <summary>
    /// Holds an input lock for the whole wait and activation, so every Push here is matched by a
    /// Pop.
    /// </summary>
    IEnumerator ActivateDelayed(GameObject screen, bool notifyOpened = true, float delay = DEFAULT_DELAY)
    {
		_inputControl.Push();
		// Uses unscaled time so waits still end when timeScale is 0; at 60 fps a 0.1 s delay takes
		// about six frames.
		while(delay > 0)
		{
			yield return null;
			delay -= Time.unscaledDeltaTime;
		}
				
        // Logs and releases the input lock; a null or destroyed screen is not activated.
        if (screen == null)
        {
            DbgUtil.Error("cannot activate null screen");
            _inputControl.Pop();
            yield break;
        }

	    screen.SetActive(true);
		// Sent after activation so receivers run on an active object.
		screen.SendMessage("RefreshContents", SendMessageOptions.DontRequireReceiver);
		if(notifyOpened)
		{
        	OnPanelOpened(screen);
		}
		
		_inputControl.Pop();		
    }

    /// <summary>
    /// Hides without OnChangePanel; ExitView sends both messages and DestroyPanel removes the
    /// object.
    /// </summary>
    private void DeactivateView(GameObject view)
    {
        view.SendMessage("OnClosing", SendMessageOptions.DontRequireReceiver);
        NGUITools.SetActive(view, false);
    }

    private void ExitView(GameObject view)
    {
        view.SendMessage("OnClosing", SendMessageOptions.DontRequireReceiver);
		view.SendMessage("OnChangePanel", SendMessageOptions.DontRequireReceiver);
        NGUITools.SetActive(view, false);
    }

    private void DestroyPanel(GameObject view)
    {
        view.SendMessage("OnClosing", SendMessageOptions.DontRequireReceiver);
        GameObject.Destroy(view);
    }

    /// <summary>
    /// Every listener receives the closed panel as the message argument.
    /// </summary>
    private void OnPanelClosed(GameObject panel)
    {
        foreach (var widget in _eventListeners)
        {
            widget.SendMessage("OnPanelClosed", panel, SendMessageOptions.DontRequireReceiver);
        }
    }
	
    private void OnPanelOpened(GameObject panel)
    {
        foreach (var widget in _eventListeners)
        {
            widget.SendMessage("OnPanelOpened", panel, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void AddEvenListener(GameObject go)
    {
        _eventListeners.Add(go);
    }

    public void RemoveEvenListener(GameObject go)
    {
        _eventListeners.Remove(go);
    }

    /// <summary>
    /// Drops references without closing anything, so listed objects keep their current active
    /// state.
    /// </summary>
    public void ResetHistory()
    {
        _history.Clear();
        _popupStack.Clear();
        _currentRoot = null;
    }
	
	public void ResetControls()
	{
		// Counters are zeroed directly, and the spinner object is hidden here because a reset may
		// not run its callback.
		_spinner.Reset();
		_inputControl.Reset();
		_spinnerControl.Reset();
		_effectControl.Reset();
		if(uiSpinner.activeSelf){
			uiSpinner.SetActive(false);
		}
	}
		
    public void Back(int count = 1)
    {
        // Example: count 2 with one entry is ignored, and nothing is queued.
        if (_history.Count >= count)
        {
            _uiCommands.Enqueue(new UIBack(this, count));
        }
    }
	
	private void ShowSpinner(bool show)
	{
		if(uiSpinner != null && _inputControl != null)
		{
			// Each show pushes the input lock and each hide pops it, tying input blocking to the
			// spinner.
			if(show)
			{			
				uiSpinner.SetActive(true);
				_inputControl.Push();
			}
			else
			{
				uiSpinner.SetActive(false);
				_inputControl.Pop();
			}			
		}
	}
	
	private void EnableCameraEffect(bool enable)
	{
		// Looked up on every call, so "black_bg" must stay a direct child of Top_UI.
		GameObject overlay = Top_UI.transform.FindChild("black_bg").gameObject;
        if (enable)
		{						
            overlay.SetActive(true);
		}
		else
        {
            overlay.SetActive(false);
		}
	}
	
    private void PushView(GameObject panel)
    {
        _history.Push(panel);
    }

    private void InternalClosePanel(GameObject panel)
    {
        // An explicit panel is only checked against the top, and is popped from history when it
        // is the top.
        if (panel != null)
        {
            //we only check for null because someone might call ClosePanel
            //before the panel has been actually opened (queue is not empty, for example)
            GameObject top = _history.Peek();
            if (top != null)
            {
                if (panel != top)
                {
                    DbgUtil.Error("Panel " + panel.name + " is not the current active panel");
                    return;
                }
                _history.Pop();
                
            }
        }
        else if (_history.Count > 0)
        {
            _history.Check();
			panel = _history.Pop();
        }

        // The closed panel is exited and listeners told, but unlike GoBack no new top is activated
        // here.
        if (panel != null)
        {
            ExitView(panel);
            OnPanelClosed(panel);
        }

    }

    /// <summary>
    /// Pops and exits entries until parentObject is on top; a null ancestor unwinds everything.
    /// Example: history A, B, C and opening D with ancestor A exits C and B, leaving A, D.
    /// </summary>
    private void OpenPanel(GameObject panel, GameObject parentObject)
    {	
		// True when there was more than one entry before, so MENU_TOP fires only when opening
		// collapses history to a single entry, e.g. A, B with a null ancestor becoming just D.
		bool wasTopLevel = _history.Count > 1;
        if (_history.Count > 0)
        {
            //check for same panel
            GameObject top = _history.Peek();
            // Re-opening the panel already on top does nothing.
            if (top != null && top == panel)
                return;
            //identify subpanels belonging to current
            while (_history.Count > 0)
            {
                GameObject top2 = _history.Peek();
                if (top2 != parentObject)
                {
                    _history.Pop();
                    ExitView(top2);
                    OnPanelClosed(top2);
                }
                else
                    break;
            }
        }

        PushView(panel);
        // Zero delay, so the panel activates and listeners hear OnPanelOpened before this returns.
        ActivateView(panel, true, 0);
		
        if (wasTopLevel && _history.Count == 1)
        {
            Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.MENU_TOP);
        }
    }

    /// <summary>
    /// Exits every entry but sends no OnPanelClosed and leaves popups open.
    /// </summary>
    private void CloseAllPanels()
    {
        while (_history.Count > 0)
        {
            GameObject panel = _history.Pop();
            if(panel != null)
				ExitView(panel);
        }
    }


    /// <summary>
    /// The previous top is hidden but stays in history, so GoBack can reactivate it later.
    /// </summary>
    private void OpenSubPanel(GameObject panel)
    {
        if (_history.Count > 0)
        {
            //check for same panel
            if (_history.Peek() == panel)
                return;
            if (_history.Peek() == null)
            {
                DbgUtil.Error("null history top");
            }
			
			DeactivateView(_history.Peek());
        }
        
        if(panel == null)
		{
			DbgUtil.Error("Opening null subpanel ??");
		}
        PushView(panel);
        ActivateView(panel, true, 0);
        Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.MENU_PUSH);
    }


    /// <summary>
    /// Replaces the top entry, so history length stays the same; no listener message or menu event
    /// is sent.
    /// </summary>
    private void OpenView(GameObject view)
    {
        if (_history.Count > 0)
        {
            _history.Check();
            GameObject oldtop = _history.Pop();
            if (oldtop == null)
            {
                DbgUtil.Error("null history top");
            }
			ExitView(oldtop);
        }
        
        if(view == null)
		{
			DbgUtil.Error("Opening null view ??");
		}
        _history.Push(view);
        ActivateView(view, false, 0);
    }


    /// <summary>
    /// Example: history A, B, C with count 1 closes C, reactivates B and fires MENU_POP; count 2
    /// leaves A and fires both MENU_POP and MENU_TOP.
    /// </summary>
    private void GoBack(int count)
    {
        _history.Check();
        for (int i = 0; i < count; ++i)
        {
            GameObject top = _history.Pop();			
            ExitView(top);
            OnPanelClosed(top);
        }

        if (_history.Count > 0)
        {
            _history.Check();
            GameObject top = _history.Peek();
            ActivateView(top, true, 0);
            Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.MENU_POP);
        }
		
        if (_history.Count <= 1)
        {
            Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.MENU_TOP);
        }
    }


    /// <summary>
    /// Pushes the parents from last to first and then views[0], so views[0] ends on top and is the
    /// only one activated.
    /// </summary>
    void ActivateWithParents(GameObject[] views, bool clearStack)
    {
        GameObject first = views[0];

        if (_history.Count > 0)
        {
            _history.Check();
            GameObject oldtop = _history.Pop();

            ExitView(oldtop);
            OnPanelClosed(first);
        }

        if (clearStack)
        {
            _history.Check();

            while (_history.Count > 0)
            {
                GameObject panel = _history.Pop();
                // Entries also in views are not exited because they are pushed back below; their
                // active state is left unchanged.
                if (Array.IndexOf(views, panel) == -1)
                {
                    ExitView(panel);
                }
            }
        }

        for (int i = views.Length - 1; i >= 1; --i)
        {
            if (views[i] == null)
            {
                DbgUtil.Error("Null panel in parents list");				
            }
            PushView(views[i]);
        }
        PushView(first);
        ActivateView(first, true, 0);
        Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.MENU_PUSH);
    }
	
	/// <summary>
	/// CloseView here is the static method, so it only enqueues a close command for a later Update,
	/// while OpenView runs directly after the second end-of-frame wait.
	/// </summary>
	IEnumerator ChangeView(GameObject current, GameObject next)
	{
		yield return new WaitForEndOfFrame();		
		CloseView(current);
		yield return new WaitForEndOfFrame();
		OpenView(next);
	}

    /// <summary>
    /// With instance set, a fresh copy is parented and offset in z. Otherwise the given object
    /// itself is shown, and if it is already the top popup it is returned without a second push or
    /// overlay push.
    /// </summary>
    private GameObject OpenPopup(GameObject prefab, Transform parent, bool instance)
    {
        GameObject popup;
        if (instance)
        {
            popup = GameObject.Instantiate(prefab);
            popup.transform.parent = parent;
            float zpos = DIALOG_BASE_ZOFFSET - (_popupStack.Count * 20f);			
            popup.transform.localPosition = new Vector3(0, 0, zpos);
            popup.transform.localRotation = Quaternion.identity;
            popup.transform.localScale = Vector3.one;
        }
        else
        {
            popup = prefab;
            if (_popupStack.Count > 0 && _popupStack.Peek() == popup)
            {
                return popup;
            }
        }
        
        if (popup == null)
        {
            DbgUtil.Error("Trying opening null popup ??");
        }

        if (_popupStack.Count > 0)
        {
            if (_popupStack.Peek() == null)
            {
                DbgUtil.Error("Null popup in popup stack.. How it is possible!!?");
            }
			
            // The covered popup is told and hidden, so only the top popup is visible.
            _popupStack.Peek().SendMessage("OnPopupBack", SendMessageOptions.DontRequireReceiver);
            _popupStack.Peek().SetActive(false);
        }

        _popupStack.Push(popup);
		// Every push matches the BlackEffect.Pop in InternalClosePopup, so the overlay stays on
		// while any popup is open.
		BlackEffect.Push();

        // Activation waits DEFAULT_DELAY, so the returned object is not yet active when the caller
        // receives it.
        ActivateView(popup, false, DEFAULT_DELAY);
        return popup;
    }

    /// <summary>
    /// On an empty stack it returns before popping BlackEffect, which keeps the counts balanced.
    /// </summary>
    private void InternalClosePopup(bool destroyPanel)
    {
        if (_popupStack.Count == 0)
        {
            return;
        }

        GameObject pop = _popupStack.Pop();
        if (pop == null)
        {
            DbgUtil.Error("null popup top");
        }
        if (destroyPanel)
        {
            // Destroying removes the object entirely, so a popup shown in place rather than
            // instantiated cannot be opened again.
            DestroyPanel(pop);
        }
        else
        {
            DeactivateView(pop);
        }

        if (_popupStack.Count > 0)
        {
            if (_popupStack.Peek() == null)
            {
                DbgUtil.Error("null popup in popup stack");
            }
            // The uncovered popup is reactivated at once with no delay, then told it is in front
            // again.
            _popupStack.Peek().gameObject.SetActive(true);
            _popupStack.Peek().SendMessage("OnPopupFront", SendMessageOptions.DontRequireReceiver);
        }
		
		BlackEffect.Pop();
    }
}
