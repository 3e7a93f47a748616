// The host: Unity's part of a start. Builds the boot scene in code, runs the player loop, prints the log
// and each state the game's FSM enters, and takes typed input (click, type, key, show, wait, quit).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
	/// <summary>
	/// Layer index of "UI_Main". Node gives it to every root object it makes; children take their
	/// parent's layer instead.
	/// </summary>
	static int s_UILayer;
	/// <summary>
	/// Lines read by the console thread. The main loop drains them between frames, so game objects
	/// are only touched on the main thread.
	/// </summary>
	static readonly ConcurrentQueue<string> s_Input = new ConcurrentQueue<string>();
	/// <summary>
	/// Set by the reader thread at end of input. Volatile, so the main loop sees the write.
	/// </summary>
	static volatile bool s_InputEnded;
	/// <summary>
	/// Real elapsed time since start. Step compares it with s_Frames to hold the frame rate.
	/// </summary>
	static readonly Stopwatch s_Clock = Stopwatch.StartNew();
	static long s_Frames;

	static int Main(string[] args)
	{
		// 0 keeps the server address stored in the settings asset.
		int port = 0;
		string data = Path.Combine(Path.GetTempPath(), "game-host");
		// The i + 1 bound means a flag in last place, which has no value after it, is ignored.
		for (int i = 0; i + 1 < args.Length; i++)
		{
			if (args[i] == "--port") port = int.Parse(args[i + 1]);
			if (args[i] == "--data") data = args[i + 1];
		}
		PlayerLoop.DataPath = Path.GetFullPath(data);
		ClientConfig config = Resources.Load<ClientConfig>("GameSettings");
		if (port > 0) config.APP_URL = "127.0.0.1:" + port;
		Console.WriteLine("[host] server http://" + config.APP_URL + "/" + config.API_VERSION + ", data " + PlayerLoop.DataPath);
		Console.WriteLine("[host] commands: click <path> | type <path> <text> | key <KeyCode> | show | wait <state|seconds> | quit");

		BuildBootScene();
		// A background thread, so a ReadLine that is still blocked does not keep the process alive
		// after Main returns.
		new Thread(ReadInput) { IsBackground = true }.Start();
		while (!PlayerLoop.QuitRequested)
		{
			string line;
			// Every queued command runs before the next frame. QuitRequested is checked per line,
			// so commands after a quit are left unrun.
			while (!PlayerLoop.QuitRequested && s_Input.TryDequeue(out line))
				if (!Execute(line.Trim())) return 0;
			// Once stdin has closed and every command has run, the loop ends instead of stepping
			// frames forever.
			if (s_InputEnded && s_Input.IsEmpty) break;
			Step();
		}
		// Reached when input has ended. Quit is called only if the game has not already asked for
		// it.
		if (!PlayerLoop.QuitRequested) Application.Quit();
		return 0;
	}

	static void ReadInput()
	{
		string line;
		while ((line = Console.ReadLine()) != null) s_Input.Enqueue(line);
		s_InputEnded = true;
	}

	// One frame, paced to the frame time in real time.
	static void Step()
	{
		PlayerLoop.Frame();
		s_Frames++;
		// due is the target time for s_Frames frames minus the real elapsed time. At a FrameTime
		// of 1/60 s, frame 120 targets 2000 ms; at 1990 ms elapsed it sleeps 10 ms. Late frames
		// are not slept, so the loop catches up.
		long due = (long)(s_Frames * PlayerLoop.FrameTime * 1000f) - s_Clock.ElapsedMilliseconds;
		if (due > 0) Thread.Sleep((int)due);
	}

	static void BuildBootScene()
	{
		// Looked up before the first Node call, since root nodes take this layer.
		s_UILayer = LayerMask.NameToLayer("UI_Main");

		var client = new GameObject("ChallengeClient");
		client.AddComponent<RemoteClock>();
		client.AddComponent<ChallengeClient>();
		GameObject game = new GameObject("GameManager");
		// The atlas catalogue the scene's GameManager holds (its atlases are art: none here).
		game.AddComponent<GameManager>().AtlasDB = ScriptableObject.CreateInstance<AtlasDatabase>();
		// A scene object: AdsManager.CreateInstance makes none while one exists, and its Start instantiates
		// the prefab set in its field.
		GameObject fuse = Resources.Load<GameObject>("FuseSDK");
		// The loaded prefab is given a FuseSDK component when it lacks one.
		if (fuse.GetComponent<FuseSDK>() == null) fuse.AddComponent<FuseSDK>();
		GameObject ads = new GameObject("AdsManager");
		ads.transform.parent = game.transform;
		ads.AddComponent<AdsManager>().fusePrefab = fuse;

		GameObject managerObject = Node("UIManager", null);
		UIManager manager = managerObject.AddComponent<UIManager>();
		UICameraFor(managerObject.transform);
		GameObject top = Node("TopUI", managerObject.transform);
		// TopUI switches to UI_Top before its camera and children are made. Node copies the layer
		// only at creation, so the camera's masks and every node under TopUI get UI_Top.
		top.layer = LayerMask.NameToLayer("UI_Top");
		UICameraFor(top.transform);
		manager.Top_UI = top;
		Hidden(Node("black_bg", top.transform));
		manager.uiSpinner = Hidden(Label("Spinner", top.transform, "..."));

		GameObject loading = Node("LoadingScreen", top.transform);
		loading.SetActive(false);
		loading.AddComponent<MainLoadingScreen>().hintLabel = Label("Hint", loading.transform, "").GetComponent<UILabel>();
		manager.loadingScreen = loading;

		GameObject dialog = Node("DialogAlert", top.transform);
		dialog.SetActive(false);
		UIDialog alert = dialog.AddComponent<UIDialog>();
		alert.text = Label("Message", dialog.transform, "").GetComponent<UILabel>();
		// Each button is a collider plus a child named Label holding the caption, so show lists
		// the caption under <button>/Label.
		alert.btnCancel = Button("ibtn_cancel", dialog.transform, "Close");
		alert.btn1 = Button("ibtn_opt1", dialog.transform, "OK");
		alert.btn2 = Button("ibtn_opt2", dialog.transform, "");
		Hidden(Node("black_bg", dialog.transform));
		manager.dialogAlert = dialog;

		// false keeps the start screen hidden in the boot scene.
		BuildStartScreen(false);

		GameObject host = new GameObject("Host");
		host.AddComponent<FsmTap>();
		// Kept across scene loads, so FsmTap's OnLevelWasLoaded still runs after a reset loads
		// Signin.
		UnityEngine.Object.DontDestroyOnLoad(host);
	}

	// The UI root with the start screen: hidden in the boot scene (InitState shows it), shown in the
	// Signin scene a reset loads.
	internal static void BuildStartScreen(bool active)
	{
		GameObject uiRoot = Node("UIRoot", null);
		uiRoot.tag = "UI_Root";
		GameObject startObject = Node("BC_StartScreen", uiRoot.transform);
		startObject.SetActive(active);
		StartScreen start = startObject.AddComponent<StartScreen>();
		start.btnStart = Button("btn_start", startObject.transform, "Start");
		start.btnFbLogin = Button("btn_fb_login", startObject.transform, "");
		start.fbPicture = Hidden(Node("fb_picture", startObject.transform));
		start.fbPicture.AddComponent<FbPicture>();
		start.fbLoginIncentive = Hidden(Label("fb_login_incentive", startObject.transform, ""));
		start.fbLoginBonus = Hidden(Label("fb_login_bonus", startObject.transform, ""));
		start.txtLoading = Label("txt_loading", startObject.transform, "Loading...");
	}

	static GameObject Node(string name, Transform parent)
	{
		var go = new GameObject(name);
		// The layer is copied at creation only; changing a parent's layer later leaves its
		// existing children as they were.
		go.layer = parent != null ? parent.gameObject.layer : s_UILayer;
		if (parent != null) go.transform.parent = parent;
		return go;
	}

	// The camera that takes NGUI's events for its parent's layer (UI_Main, or UI_Top for dialogs and
	// the loading screen, which the game's input lock on UI_Main leaves clickable).
	static void UICameraFor(Transform parent)
	{
		GameObject go = Node("Camera", parent);
		// 1 << layer makes a one-layer mask: layer 5 gives 32, so the camera draws and takes
		// events only for that layer.
		go.AddComponent<Camera>().cullingMask = 1 << go.layer;
		go.AddComponent<UICamera>().eventReceiverMask = 1 << go.layer;
	}

	static GameObject Label(string name, Transform parent, string text)
	{
		GameObject go = Node(name, parent);
		go.AddComponent<UILabel>().text = text;
		return go;
	}

	static GameObject Button(string name, Transform parent, string text)
	{
		GameObject go = Node(name, parent);
		go.AddComponent<BoxCollider>();
		Label("Label", go.transform, text);
		return go;
	}

	static GameObject Hidden(GameObject go)
	{
		go.SetActive(false);
		return go;
	}

	static bool Execute(string line)
	{
		// Blank lines are ignored.
		if (line.Length == 0) return true;
		// At most 3 parts, so typed text keeps its inner spaces. "type a/name John Smith" gives
		// ["type", "a/name", "John Smith"].
		string[] parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		string arg = parts.Length > 1 ? parts[1] : null;
		GameObject go;
		switch (parts[0])
		{
			case "quit":
				Application.Quit();
				return false;
			case "show":
				Console.WriteLine("[show] state " + State() + ", scene '" + SceneManager.GetActiveScene().name + "'");
				// Only the active scene's roots are walked, so the Host object kept by
				// DontDestroyOnLoad is not listed.
				foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
					Show(root.transform, null);
				break;
			case "click":
				go = Resolve(arg);
				if (go != null) Console.WriteLine(UICamera.Click(go) ? "[click] " + PathOf(go) : "[click] not reachable (inactive or input blocked): " + arg);
				break;
			case "type":
				go = Resolve(arg);
				// With no text given, an empty string is typed.
				if (go != null) Console.WriteLine(UICamera.Type(go, parts.Length > 2 ? parts[2] : "") ? "[type] " + PathOf(go) : "[type] not reachable: " + arg);
				break;
			case "wait":
				Wait(arg);
				break;
			case "key":
				KeyCode key;
				// Names follow KeyCode, for example "key Escape".
				if (!Enum.TryParse(arg, out key)) { Console.WriteLine("[host] unknown key: " + arg); break; }
				// The key is held for exactly one paced frame, then released, so the game sees one
				// press.
				Input.SetKey(key, true);
				Step();
				Input.SetKey(key, false);
				Console.WriteLine("[key] " + key);
				break;
			default:
				Console.WriteLine("[host] unknown command: " + parts[0]);
				break;
		}
		return true;
	}

	static string State()
	{
		// "(none)" when there is no GameManager, no FSM or no current state.
		return GameManager.Instance != null && GameManager.Instance.FSM != null ? GameManager.Instance.FSM.CurrentStateID ?? "(none)" : "(none)";
	}

	// wait <seconds>, or wait <FSM state> (at most 120 s).
	static void Wait(string arg)
	{
		float seconds;
		// Invariant culture reads "2.5" the same in every locale. Any argument that is not a
		// number, including none, is taken as a state name.
		bool timed = float.TryParse(arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds);
		// Untimed waits give up after 120 s of real time.
		float end = Time.realtimeSinceStartup + (timed ? seconds : 120f);
		while (Time.realtimeSinceStartup < end && !PlayerLoop.QuitRequested && (timed || State() != arg)) Step();
		if (!timed) Console.WriteLine(State() == arg ? "[wait] reached " + arg : "[wait] timed out in state " + State());
	}

	static void Show(Transform t, string path)
	{
		GameObject go = t.gameObject;
		// An inactive object hides its whole subtree.
		if (!go.activeInHierarchy) return;
		path = path == null ? go.name : path + "/" + go.name;
		// Layer 0 objects, such as GameManager and ChallengeClient, are not printed, but their
		// children are still walked.
		if (go.layer != 0)
		{
			UILabel label = go.GetComponent<UILabel>();
			UIInput input = go.GetComponent<UIInput>();
			Console.WriteLine("  " + path + (label != null ? "  \"" + label.text + "\"" : "") + (input != null ? "  input \"" + input.text + "\"" : ""));
		}
		for (int i = 0; i < t.childCount; i++) Show(t.GetChild(i), path);
	}

	// A full path from a root (UIRoot/BC_StartScreen/btn_start), or the end of one (btn_start).
	static GameObject Resolve(string path)
	{
		if (string.IsNullOrEmpty(path)) { Console.WriteLine("[host] missing object path"); return null; }
		var matches = new List<GameObject>();
		foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
			Collect(root.transform, path, matches);
		// The first active match in depth-first order wins. Otherwise the first inactive match is
		// returned, so click can report it as not reachable.
		foreach (GameObject go in matches) if (go.activeInHierarchy) return go;
		if (matches.Count > 0) return matches[0];
		Console.WriteLine("[host] no object at " + path);
		return null;
	}

	static void Collect(Transform t, string path, List<GameObject> matches)
	{
		string full = PathOf(t.gameObject);
		// Suffix matches need a "/" boundary: "btn_start" matches
		// "UIRoot/BC_StartScreen/btn_start" but not "xbtn_start".
		if (full == path || full.EndsWith("/" + path)) matches.Add(t.gameObject);
		for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), path, matches);
	}

	static string PathOf(GameObject go)
	{
		string path = go.name;
		for (Transform p = go.transform.parent; p != null; p = p.parent) path = p.name + "/" + path;
		return path;
	}
}

// Prints each state the game's FSM enters: after GameManager.Start has built the machine (this Start
// runs after it), each registered state is wrapped in a state that prints its name and passes on.
class FsmTap : MonoBehaviour
{
	void Start()
	{
		// Reads FSMSystem's private "states" field by name through reflection.
		FieldInfo field = typeof(FSMSystem).GetField("states", BindingFlags.NonPublic | BindingFlags.Instance);
		var states = (Dictionary<string, FSMState>)field.GetValue(GameManager.Instance.FSM);
		// The keys are copied first, since assigning into the dictionary while enumerating its
		// keys would throw.
		foreach (string name in new List<string>(states.Keys)) states[name] = new Printed(name, states[name]);
	}

	class Printed : FSMState
	{
		readonly string m_Name;
		readonly FSMState m_State;

		public Printed(string name, FSMState state)
		{
			m_Name = name;
			m_State = state;
			// The wrapper shares the wrapped state's machine.
			FSM = state.FSM;
		}

		/// <summary>
		/// The line prints before the wrapped OnEnter, so it comes ahead of anything that state
		/// logs.
		/// </summary>
		public override void OnEnter() { Console.WriteLine("[FSM] enter " + m_Name); m_State.OnEnter(); }
		public override void OnExit() { m_State.OnExit(); }
		public override void OnUpdate() { m_State.OnUpdate(); }
		public override void OnPush() { m_State.OnPush(); }
		public override void OnPop() { Console.WriteLine("[FSM] back to " + m_Name); m_State.OnPop(); }
	}

	void OnLevelWasLoaded()
	{
		// Each time the Signin scene loads, a new UIRoot with a visible start screen is built in
		// it.
		if (SceneManager.GetActiveScene().name == "Signin") Program.BuildStartScreen(true);
	}
}
