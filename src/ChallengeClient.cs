/*
 * Runs the game's server command pipeline and account session as one persistent scene object.
 * Posted commands go either into a foreground queue, served one at a time, or into a background
 * queue whose entries all start together. A coroutine started in Start moves them into a running
 * list and steps every running job once per frame until Execute reports it finished. Each finished
 * job passes through CompletedJob, which syncs the remote clock, dispatches success or error
 * handlers and may requeue an offline failure. The register, login and link methods build
 * ChallengeCommands whose completion handlers store player data, open the session and report
 * analytics before raising SigninSuccess.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using BC_Json;
using TapjoyUnity;

public class ChallengeClient : MonoBehaviour
{
  private string _signinToken;
  private bool _loggedIn;
  private bool _dispatchCommands;
  private bool _firstFBLogin;
  private bool _newUser;

  /// <summary>
  /// Foreground commands waiting their turn; only one of them runs at a time, gated by _checkQueue.
  /// </summary>
  private LinkedList<AsyncCommand> _commandQueue;
  private LinkedList<AsyncCommand> _backgroundQueue;

  private URLCache _cache;
  private RemoteClock _serverTime;
  private string _socialID;

  private string _userID;

  /// <summary>
  /// Jobs currently being stepped each frame, foreground and background mixed.
  /// </summary>
  private List<AsyncCommand> _runningJobs;
  /// <summary>
  /// True when no foreground job is running; the dispatcher clears it when it dequeues one, and it
  /// is set again when a foreground job completes or the queue is reset.
  /// </summary>
  private bool _checkQueue;

  private ClientConfig _clientConfig;
  public DebugOptions debug;

  public event System.Action SigninSuccess;
  public event Action<int, object> LinkCallback;
  public event Action<int> ServerError;
  public event Action<int> SigninFailed;

  public event Action<AsyncCommand> CommandStarted;
  public event Action<AsyncCommand> CommandCompletion;

  /// <summary>
  /// Statuses of a failed sign-in, as raised by SigninFailed.
  /// </summary>
  public static class Result
  {
    public const int FAILED = 1;
    public const int INVALID_SERVER_RESPONSE = 2;
    public const int INVALID_XTOKEN = 3;
    public const int USER_ASSOCIATED_WITH_FB = 10;
    public const int FB_USER_MISMATCH = 11;
  }

  /// <summary>
  /// Finds the client by the object name that Awake assigns and caches it in _instance; when the
  /// lookup yields no component, the command is dropped without error.
  /// </summary>
  public static void PostCommand(AsyncCommand command)
  {
    if (!_instance)
    {
      _instance = GameObject.Find("ChallengeClient").GetComponent<ChallengeClient>();
    }

    if (_instance)
    {
      _instance.Post(command);
    }
  }

  /// <summary>
  /// Reads through _instance, so Awake must have run first; before that _instance is null and the
  /// getter throws.
  /// </summary>
  public static DateTime Now
  {
    get
    {
      return _instance.UtcNow();
    }
  }

  private static ChallengeClient _instance = null;
  public static ChallengeClient Instance
  {
    get
    {
      return _instance;
    }
  }

  void Awake()
  {
    // Keeping the object across scene loads lets the queues and session survive, and the fixed
    // name is what PostCommand searches for.
    DontDestroyOnLoad(gameObject);
    gameObject.name = "ChallengeClient";
    ChallengeClient._instance = this;
    _loggedIn = false;
    _dispatchCommands = true;
    _signinToken = null;
    _newUser = false;
    _firstFBLogin = false;
    _checkQueue = true;
    _userID = null;
    _socialID = null;

    _commandQueue = new LinkedList<AsyncCommand>();
    _backgroundQueue = new LinkedList<AsyncCommand>();
    _runningJobs = new List<AsyncCommand>(16);

    // 3 << 20 equals 3 × 1,048,576 = 3,145,728.
    _cache = new URLCache(3 << 20, "ChallengeCache", null);
  }

  void Start()
  {
    // RemoteClock is optional: without one on this object, UtcNow falls back to the device clock
    // and UpdateServerTime does nothing.
    _serverTime = GetComponent<RemoteClock>();
    _clientConfig = ClientConfig.Instance;
    ServerUrl = _clientConfig.APP_URL;
    // Commands posted before this point just wait in the queues; nothing is dispatched until this
    // coroutine runs.
    StartCoroutine(ProcessCommandQueue());
  }

  public string Token
  {
    get { return _signinToken; }
    set { _signinToken = value; }
  }

  public string UserId
  {
    get { return _userID; }
    set { _userID = value; }
  }

  public string SocialID
  {
    get { return _socialID; }
    set { _socialID = value; }
  }

  public URLCache cache
  {
    get { return _cache; }
  }

  public DateTime UtcNow()
  {
    if (_serverTime)
    {
      return _serverTime.UtcNow;
    }
    return DateTime.UtcNow;
  }

  public string ServerUrl { get; set; }

  public string AlternativeUrl { get; set; }

  public ClientConfig Config
  {
    get { return _clientConfig; }
  }

  public bool LoggedIn
  {
    get { return _loggedIn; }
  }

  public bool FirstFBLogin { get { return _firstFBLogin; } }

  /// <summary>
  /// Records who is signed in: user_id comes from the server reply, the social id and both flags
  /// from the caller. _newUser set here picks the branch in ReportLoginAnalytics, so each register
  /// and login handler calls this first.
  /// </summary>
  public void OpenSession(JsonObject jsonData, string fbUserID, bool firstFBLogin, bool newUser)
  {
    _userID = jsonData.ParseString("user_id");
    _newUser = newUser;
    _firstFBLogin = firstFBLogin;
    _socialID = fbUserID;
    _loggedIn = true;
  }

  /// <summary>
  /// Clears identity and the login flag but leaves _newUser and _firstFBLogin as they were.
  /// </summary>
  public void CloseSession()
  {
    _signinToken = null;
    _userID = null;
    _socialID = null;
    _loggedIn = false;
  }

  /// <summary>
  /// Foreground commands join the tail, so they run in posting order.
  /// </summary>
  public void Post(AsyncCommand call)
  {
    if (call.background)
    {
      _backgroundQueue.AddLast(call);
    }
    else
    {
      _commandQueue.AddLast(call);
    }
  }

  /// <summary>
  /// Stops only the start of new commands; jobs already in the running list keep executing each
  /// frame.
  /// </summary>
  public void Pause()
  {
    _dispatchCommands = false;
  }

  public void Resume()
  {
    _dispatchCommands = true;
  }

  /// <summary>
  /// Drops pending foreground commands and every running job, background ones included, without
  /// calling Done or raising events for them; commands still in _backgroundQueue are kept and start
  /// on the next dispatch.
  /// </summary>
  public void ResetCommandQueue()
  {
    _commandQueue.Clear();
    _runningJobs.Clear();
    _checkQueue = true;
  }

  /// <summary>
  /// The Facebook endpoint is chosen whenever an access token is given, but the Facebook arguments
  /// are sent only when both the user id and the token are present.
  /// </summary>
  public void RegisterNewUser(string fbUserId = null, string fbAccessToken = null, string friend_id = null)
  {
    ChallengeCommand cmd;
    if (fbAccessToken != null)
    {
      cmd = new ChallengeCommand(HttpVerb.Post, "/account/register/facebook");
    }
    else
    {
      cmd = new ChallengeCommand(HttpVerb.Post, "/account/register/guest");
    }
    cmd.SetArg("user_id", "__REGISTER__");
    cmd.SetArg("uuid", GameManager.GetDeviceID());
    if (friend_id != null)
    {
      cmd.SetArg("friend_id", friend_id);
    }
    if (fbUserId != null && fbAccessToken != null)
    {
      cmd.SetArg("fbUserId", fbUserId);
      cmd.SetArg("fbUserToken", fbAccessToken);
    }
    cmd.Send();
    cmd.OnComplete += (obj) =>
    {
      var jsonData = cmd.GetJsonObject();
      // Registration loads the full player record with ParseFromJSON and saves it locally before
      // the session opens.
      Singleton<PlayerData>.Instance.Player.ParseFromJSON(jsonData);
      Singleton<PlayerData>.Instance.Player.SaveToPrefs();
      OnRegisterNewUserSuccess(jsonData, fbUserId);
    };
    // A failure only raises SigninFailed with the command's status; no session state changes.
    cmd.OnFailure += OnSigninFailed;
  }

  /// <summary>
  /// On success the player is merged with UpdateFromJSON rather than fully parsed, and the session
  /// opens with no social id and newUser false, so analytics report an existing user, labelled FB
  /// or Guest by the saved fbUserID.
  /// </summary>
  public void LoginWithUserId(ulong userID, string nonce)
  {
    ChallengeCommand cmd = new ChallengeCommand(HttpVerb.Post, "/account/login/guest");
    cmd.SetArg("user_id", userID);
    cmd.SetArg("nonce", nonce);
    cmd.SetArg("uuid", GameManager.GetDeviceID());
    cmd.Send();
    cmd.OnComplete += (obj) =>
    {
      var jsonData = cmd.GetJsonObject();
      Singleton<PlayerData>.Instance.Player.UpdateFromJSON(jsonData);
      Singleton<PlayerData>.Instance.Player.SaveToPrefs();
      OpenSession(jsonData, null, false, false);
      OnLoginSuccess(jsonData);
    };
    cmd.OnFailure += OnSigninFailed;

    // These resets run right after sending, before any reply; the completion handler then sets the
    // final values through OpenSession.
    _socialID = null;
    _firstFBLogin = false;
  }

  /// <summary>
  /// Same flow as guest login, but the whole player record is parsed and the session opens under
  /// the Facebook id with firstFBLogin false.
  /// </summary>
  public void LoginWithFB(string fbUserId, string fbUserToken, string friend_id)
  {
    ChallengeCommand cmd = new ChallengeCommand(HttpVerb.Post, "/account/login/facebook");
    cmd.SetArg("fbUserId", fbUserId);
    cmd.SetArg("fbUserToken", fbUserToken);
    cmd.SetArg("uuid", GameManager.GetDeviceID());
    if (friend_id != null)
    {
      cmd.SetArg("friend_id", friend_id);
    }

    cmd.Send();
    cmd.OnComplete += (obj) =>
    {
      var jsonData = cmd.GetJsonObject();
      Singleton<PlayerData>.Instance.Player.ParseFromJSON(jsonData);
      Singleton<PlayerData>.Instance.Player.SaveToPrefs();
      OpenSession(jsonData, fbUserId, false, false);
      OnLoginSuccess(jsonData);
    };
    cmd.OnFailure += OnSigninFailed;

    _socialID = null;
    _firstFBLogin = false;
  }

  /// <summary>
  /// Links Facebook to an existing guest id and nonce; it is the only login path that opens the
  /// session with firstFBLogin true, and unlike the two login methods it leaves _socialID untouched
  /// before the reply.
  /// </summary>
  public void LinkWithFB(string fbUserId, string fbUserToken, ulong user_id, string nonce, string friend_id)
  {
    ChallengeCommand cmd = new ChallengeCommand(HttpVerb.Post, "/account/link/facebook");
    cmd.SetArg("user_id", user_id);
    cmd.SetArg("nonce", nonce);
    cmd.SetArg("fbUserId", fbUserId);
    cmd.SetArg("fbUserToken", fbUserToken);
    cmd.SetArg("uuid", GameManager.GetDeviceID());
    if (friend_id != null)
    {
      cmd.SetArg("friend_id", friend_id);
    }
    cmd.Send();
    cmd.OnComplete += (obj) =>
    {
      var jsonData = cmd.GetJsonObject();
      Singleton<PlayerData>.Instance.Player.ParseFromJSON(jsonData);
      Singleton<PlayerData>.Instance.Player.SaveToPrefs();
      OpenSession(jsonData, fbUserId, true, false);
      OnLoginSuccess(jsonData);
    };
    cmd.OnFailure += OnSigninFailed;

    _firstFBLogin = false;
  }

  /// <summary>
  /// Binds Facebook to the current profile without opening a session; success updates the saved
  /// player's invite and Facebook ids and the social id, and both outcomes report through
  /// LinkCallback with the command status, passing the result only on success.
  /// </summary>
  public void LinkUserProfile(string fbUserId, string fbAccessToken, string friend_id)
  {

    ChallengeCommand cmd = new ChallengeCommand(HttpVerb.Post, "/account/bind/facebook");
    cmd.SetArg("fbUserId", fbUserId);
    cmd.SetArg("fbUserToken", fbAccessToken);
    if (friend_id != null)
    {
      cmd.SetArg("friend_id", friend_id);
    }
    cmd.Send();
    cmd.OnComplete += delegate (AsyncCommand obj)
    {
      Singleton<PlayerData>.Instance.Player.invitedByUser = friend_id;
      Singleton<PlayerData>.Instance.Player.fbUserID = fbUserId;
      Singleton<PlayerData>.Instance.Player.SaveToPrefs();
      _socialID = fbUserId;
      _firstFBLogin = true;
      ReportLinkAnalytics(cmd.GetJsonObject(), friend_id != null);

      if (LinkCallback != null)
        LinkCallback(cmd.Status, obj.Result);
    };
    cmd.OnFailure += delegate ( AsyncCommand obj )
    {
      if (LinkCallback != null)
        LinkCallback(cmd.Status, null);
    };
    // Cleared at once; the success handler later sets it back to true.
    _firstFBLogin = false;
  }

  private void OnSigninFailed(AsyncCommand cmd)
  {
    if (SigninFailed != null)
      SigninFailed(cmd.Status);
  }

  /// <summary>
  /// firstFBLogin is true only for a brand-new account with a Facebook id: new_user true and
  /// fbUserId non-null give true, while a returning account or a guest registration gives false.
  /// </summary>
  private void OnRegisterNewUserSuccess(JsonObject jsonData, string fbUserId)
  {
    bool newUser = jsonData.ParseBool("new_user");
    OpenSession(jsonData, fbUserId, (newUser && fbUserId != null), newUser);

    ReportLoginAnalytics(jsonData);
    if (SigninSuccess != null)
      SigninSuccess();
  }

  /// <summary>
  /// Besides analytics this writes player state: gym power from gp, defaulting to 1 when the key is
  /// absent, and stats from the stats object.
  /// </summary>
  private void ReportLoginAnalytics(JsonObject jsonData)
  {
    bool newPlatform = jsonData.ParseBool("new_platform");
    bool multiDevice = jsonData.ParseBool("multi_device");
    Analytics.StartFirstSession(Singleton<PlayerData>.Instance.Player.userID);

    if (jsonData.ContainsKey("gp"))
      Singleton<PlayerData>.Instance.gymPower.current = jsonData.ParseFloat("gp");
    else
      Singleton<PlayerData>.Instance.gymPower.current = 1f;

    Singleton<PlayerData>.Instance.Stats.ParseFromJSON(jsonData.GetObject("stats"));

    // _newUser can only be true after a registration reply with new_user set, since every login
    // and link path passes false to OpenSession.
    if (_newUser)
    {
      if (!String.IsNullOrEmpty(Singleton<PlayerData>.Instance.Player.fbUserID))
        Analytics.SendDesignEvent(Analytics.EventArea.NULL, "LOGIN:New", "FB");
      else
        Analytics.SendDesignEvent(Analytics.EventArea.NULL, "LOGIN:New", "Guest");

      Tapjoy.SetUserID(Singleton<PlayerData>.Instance.Player.userID.ToString());
      Tapjoy.SetUserCohortVariable(1, PlatformUtils.CurrentPlatformName());
      // Mathf.FloorToInt(100f) is 100.
      Tapjoy.SetUserLevel(Mathf.FloorToInt(100f));

      // Starting currency is reported only when the reply carries the key.
      if (jsonData.ContainsKey("starting_coins"))
      {
        Analytics.Source("coins", jsonData.ParseInt("starting_coins"), "NewUserStart", "StartingCoins");
      }

      if (jsonData.ContainsKey("starting_gems"))
      {
        Analytics.Source("bucks", jsonData.ParseInt("starting_gems"), "NewUserStart", "StartingBucks");
      }
    }
    else
    {
      if (!String.IsNullOrEmpty(Singleton<PlayerData>.Instance.Player.fbUserID))
        Analytics.SendDesignEvent(Analytics.EventArea.NULL, "LOGIN:Existing", "FB");
      else
        Analytics.SendDesignEvent(Analytics.EventArea.NULL, "LOGIN:Existing", "Guest");

      // Migration takes precedence: when both flags are set, only the Migration event is sent.
      if (newPlatform)
      {
        Analytics.SendDesignEvent(Analytics.EventArea.NULL, "LOGIN", "Migration", "FBLog" + Analytics.GetLoginPlatform());
      }
      else if (multiDevice)
      {
        Analytics.SendDesignEvent(Analytics.EventArea.NULL, "LOGIN", "MultiDevice", "FBMulti" + Analytics.GetLoginPlatform());
      }

      // Ad registration happens only in the returning-user branch.
      AdsManager.RegisterUser();
    }
  }

  /// <summary>
  /// Not tied to _newUser; the same migration-over-multi-device precedence applies, and an invite
  /// acceptance is reported whenever a friend id was sent.
  /// </summary>
  private void ReportLinkAnalytics(JsonObject jsonData, bool acceptInvite)
  {
    bool newPlatform = jsonData.ParseBool("new_platform");
    bool multiDevice = jsonData.ParseBool("multi_device");


    Analytics.SendDesignEvent(Analytics.EventArea.GP, "LOGIN", "Others", "FB" + Analytics.fbSigninArea);
    if (newPlatform)
    {
      Analytics.SendDesignEvent(Analytics.EventArea.NULL, "LOGIN", "Migration", "FBLog" + Analytics.GetLoginPlatform());
    }
    else if (multiDevice)
    {
      Analytics.SendDesignEvent(Analytics.EventArea.NULL, "LOGIN", "MultiDevice", "FBMulti" + Analytics.GetLoginPlatform());
    }

    if (acceptInvite)
    {
      Analytics.SendDesignEvent(Analytics.EventArea.GP, "FRIENDS", "InviteNew", "Accepted");
    }
  }

  private void OnLoginSuccess(JsonObject data)
  {
    ReportLoginAnalytics(data);
    if (SigninSuccess != null)
      SigninSuccess();
  }

  private void NotifyError(int error)
  {
    if (ServerError != null)
    {
      ServerError(error);
    }
  }

  private void NotifyStarted(AsyncCommand call)
  {
    if (CommandStarted != null)
    {
      CommandStarted(call);
    }
  }

  private void NotifyCompletion(AsyncCommand call)
  {
    if (CommandCompletion != null)
    {
      CommandCompletion(call);
    }
  }

  /// <summary>
  /// The server clock is updated first whatever the outcome, then one kind of reporting happens;
  /// Done is called last even when a handler throws, since the catch only logs.
  /// </summary>
  void CompletedJob(AsyncCommand job)
  {
    UpdateServerTime(job.ServerTime);

    try
    {
      if (job.IsSuccess)
      {
        job.dispatchSuccessEvent();
      }
      else if (!job.silent)
      {
        // Silent jobs skip this chain and go straight to their error handler, so they never raise
        // ServerError.
        if (job.Status == 600) //600 Job Error
        {
          NotifyError(job.Status);
        }
        else if (job.Status == 500) // 500 internal error
        {
          // For 500, listeners receive the server's error number rather than the status.
          NotifyError(job.ErrNo);
        }
        else if (job.Status == -100) // Can handle some sporadic issues, also useful for debugging
        {
          int errNo = job.ErrNo;
          // Offline, the reported error becomes -100 and a foreground job is reset and pushed to
          // the head of the queue; the caller then sets _checkQueue, so it is retried on the next
          // unpaused frame. Online, listeners get job.ErrNo and nothing is retried.
          if (!Reachability.hasInternetConnection())
          {
            errNo = -100;
            if (!job.background)
            {
              job.Reset();
              _commandQueue.AddFirst(job);
            }
          }
          NotifyError(errNo);
        }
        else
        {
          // Any other failure status goes to the job's own error handler instead of ServerError.
          job.dispatchErrorEvent();
        }
      }
      else
      {
        job.dispatchErrorEvent();
      }
    }
    catch (Exception e)
    {
      Debug.LogException(e);
    }
    job.Done();
  }

  /// <summary>
  /// Loops forever, yielding once per frame. Dispatch happens before execution, so a job started
  /// this frame also gets its first Execute call this frame.
  /// </summary>
  IEnumerator ProcessCommandQueue()
  {
    while (true)
    {
      if (_dispatchCommands)
      {
        if (_backgroundQueue.Count > 0)
        {
          // All waiting background jobs start together and run side by side; they raise no
          // CommandStarted event.
          foreach (AsyncCommand cmd in _backgroundQueue)
          {
            cmd.Initialize(this);
            _runningJobs.Add(cmd);
          }
          _backgroundQueue.Clear();
        }

        // At most one foreground job starts per frame, and none while a previous foreground job is
        // still running.
        if (_checkQueue && _commandQueue.Count > 0)
        {
          AsyncCommand job = _commandQueue.First.Value;
          _checkQueue = false;
          _commandQueue.RemoveFirst();
          _runningJobs.Add(job);
          job.Initialize(this);
          NotifyStarted(job);
        }
      }

      // Walks backwards so RemoveAt(i) never shifts an entry that has yet to be visited.
      int i = _runningJobs.Count - 1;
      while (i >= 0)
      {
        AsyncCommand job = _runningJobs[i];
        if (job != null)
        {
          // A false return means the job has finished; it leaves the running list before its
          // handlers run.
          if (!job.Execute())
          {
            _runningJobs.RemoveAt(i);
            CompletedJob(job);
            // Only foreground completions raise CommandCompletion and free the slot for the next
            // queued command.
            if (!job.background)
            {
              NotifyCompletion(job);
              _checkQueue = true;
            }
          }
        }
        else
        {
          Debug.LogError("NULL JOB!!!!!");
          _runningJobs.RemoveAt(i);
        }
        i--;
      }
      yield return null;
    }
  }

  void UpdateServerTime(DateTime lastServerTime)
  {
    // DateTime.MinValue marks a reply that carried no server time, so the clock is left as it was.
    if (_serverTime != null && lastServerTime != DateTime.MinValue)
    {
      _serverTime.SetServerTime(lastServerTime);
    }
  }
}
