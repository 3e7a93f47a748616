/*
 * Runs a timed target-hitting minigame. Start loads the fighter through the GladiatorLoader, waits
 * for the active scene to finish loading, and then calls Play. Play applies the configuration,
 * resets the score and, after a delay, starts the SpawnTargets loop. That loop counts gameTime
 * down each frame and creates a target whenever respawnTimer runs out. The running flag is shared
 * by both exit paths, GameOver and the skip request in OnQuit, so whichever clears it first is the
 * only one that writes results and unloads. Subclasses supply CreateRandomTarget and can extend
 * the OnPlay, OnGameQuit, WriteResults and BeforeUnloadingGame hooks.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public abstract class MiniGameController : MonoBehaviour, IGameController
{
    public MiniFighterControl boxer;

    public Mini_HUD gameHud;

    /// <summary>
    /// Bounds in seconds for the delay before the next target; InitParamaters sets them from
    /// parameters given in hundredths of a second.
    /// </summary>
    public float minRespawnInterval;

    public float maxRespawnInterval;

    public AttackID[] validAttacks;

    /// <summary>
    /// SpawnTargets counts this down and creates a target only on the frame it crosses from
    /// positive to zero or below; it then stays idle until WaitCollisionAndSpawnTarget sets a new
    /// delay.
    /// </summary>
    private float respawnTimer;

    [SerializeField]
    public MiniGameScore score = new MiniGameScore();

    public float minTargetLifetime = 1f;

    public float maxTargetLifetime = 2f;

    public float slowMotionSpeed = 0.5f;

    private int targetSpawned;

    protected HitTargetSpawner targetSpawner;

    /// <summary>
    /// Seconds of play remaining; SpawnTargets counts it down, and Play resets it to 30 when there
    /// is no configuration.
    /// </summary>
    protected float gameTime = 30f;

    public float firstSpawnDelay = 2f;

    protected MinigameConfiguration configuration;

    protected bool running;

    public MiniAudioEvents audioEvents;

    /// <summary>
    /// Handed to the GladiatorLoader in LoadData and detached again with null in
    /// BeforeUnloadingGame.
    /// </summary>
    private RecycleBin<GameObject> gladiatorBin = new RecycleBin<GameObject>(1, "Gladiator");

    public event Action<MiniGameScore> onStatsUpdate;

    private void Awake()
    {
        if (score == null)
        {
            score = new MiniGameScore();
        }
        running = false;
    }

    private void Start()
    {
        // Without a GameManager nothing is loaded and Play is not called from here, so running
        // stays false.
        if (GameManager.Instance != null)
        {
            StartCoroutine(LoadData(GameManager.Instance.MinigameConfig));
        }
    }

    public float TimeLeft { get { return gameTime; }}

    /// <summary>
    /// Rounds up, so 2.1 seconds left shows as 3, and only exactly zero shows 0.
    /// </summary>
    public int SecondsLeft { get { return Mathf.CeilToInt(gameTime); }}

    public MinigameConfiguration Config
    {
        get { return configuration; }
        set { configuration = value; }
    }

    public MiniGameScore Score { get { return score; }}

    public void Play(MinigameConfiguration config)
    {
        configuration = config;
        targetSpawner = gameHud.GetComponent<HitTargetSpawner>();
        if (configuration != null)
        {
            // Sets the score's rank thresholds and points, then converts the marker and spawn
            // times; Reset afterwards clears only the counters.
            score.InitParameters(config.gameInfo.miniParams);
            InitParamaters(config.gameInfo.miniParams);
            gameTime = config.gameInfo.duration;
        }
        else
        {
            gameTime = 30f;
        }
        score.Reset();
        running = true;
        respawnTimer = 0f;
        targetSpawned = 0;
        OnPlay();
        GetComponent<MinigameTracker>().Play();
        gameHud.RefreshContents();
        // Started by name, as is SpawnTargets, so that OnGameQuit can stop it by name.
        StartCoroutine("ReadySetGoState");
    }

    private void OnQuit()
    {
        // Once GameOver has begun, or before Play, no skip request is sent.
        if (!running) return;
        running = false;
        OnGameQuit();
        // Local cleanup waits for OnResultWriteSuccess, which runs when this command completes.
        ChallengeCommand challengeCommand = new ChallengeCommand(HttpVerb.Post, "/minigames/" + configuration.gameInfo.id + "/skip");
        challengeCommand.SetArg("character", configuration.boxer.id);
        challengeCommand.OnComplete += OnResultWriteSuccess;
        challengeCommand.Send();
    }

    private void OnResultWriteSuccess(AsyncCommand cmd)
    {
        Analytics.SendDesignEvent(Analytics.EventArea.GP, "BOXER_TRAINING", new object[] { "SkipMini", configuration.gameInfo.weight_category, configuration.gameInfo.category, configuration.gameInfo.activity_id });
        // Clearing before WriteResults records zero hits and misses, so MeanRank yields
        // QTERank.Null as the performance.
        score.Reset();
        configuration.skipped = true;
        WriteResults();
        Singleton<MiniGameManager>.Instance.UpdateMinigameCounter(configuration.gameInfo, configuration.boxer.id);
        BeforeUnloadingGame();
        GetComponent<MinigameTracker>().Stop();
        GameManager.Instance.UnloadMinigame();
    }

    protected void InitParamaters(MiniGameParameters parameters)
    {
        // Parameters are in hundredths of a second: for example, min_marker_time 150 gives 1.5
        // seconds.
        minTargetLifetime = (float)parameters.min_marker_time * 0.01f;
        maxTargetLifetime = (float)parameters.max_marker_time * 0.01f;
        minRespawnInterval = (float)parameters.min_spawn_time * 0.01f;
        maxRespawnInterval = (float)parameters.max_spawn_time * 0.01f;
    }

    protected virtual void BeforeUnloadingGame()
    {
        GameObject go = boxer.ResetFighter();
        GladiatorLoader instance = SingletonMonobehavior<GladiatorLoader>.Instance;
        instance.DisposeGladiator(go);
        instance.SetGladiatorBin(null);
    }

    protected virtual void OnGameQuit()
    {
        // Unity's StopCoroutine with a string only stops coroutines that were started with that
        // string, which ReadySetGoState does.
        StopCoroutine("SpawnTargets");
    }

    protected virtual void OnPlay()
    {
    }

    protected virtual void WriteResults()
    {
        if (configuration != null)
        {
            score.WriteResults(configuration.results);
            score.ComputeXpAndGains(configuration.results, configuration.gameInfo);
        }
    }

    protected void NotifyStatsUpdate()
    {
        if (this.onStatsUpdate != null)
        {
            this.onStatsUpdate(score);
        }
    }

    protected void AfterTargetHitEvent(Transform target, float responseTime)
    {
        // The score and the popup both rank the same responseTime, so the popup and sound match
        // the points awarded.
        score.UpdateScore(responseTime);
        QTERank rank = score.ComputeHitRank(responseTime);
        audioEvents.PlayClipWithRank(rank);
        gameHud.GetComponent<PopupSpawner>().Spawn(target.localPosition, rank);
        gameHud.UpdateStats();
    }

    private IEnumerator ReadySetGoState()
    {
        yield return new WaitForSeconds(firstSpawnDelay);
        StartCoroutine("SpawnTargets");
    }

    private IEnumerator GameOver()
    {
        if (running)
        {
            running = false;
            // running is cleared before the three-second pause, so a quit during the pause sends
            // nothing.
            yield return new WaitForSeconds(3f);
            WriteResults();
            BeforeUnloadingGame();
            GameManager.Instance.UnloadMinigame();
        }
    }

    private IEnumerator LoadData(MinigameConfiguration config)
    {
        Scene scene = SceneManager.GetActiveScene();
        GladiatorLoader loader = SingletonMonobehavior<GladiatorLoader>.Instance;
        loader.SetGladiatorBin(gladiatorBin);
        LoadAssetRequest playerReq = loader.LoadFullGladiatorAsync(config.boxer);
        // Polls the request once per frame until MoveNext reports true.
        while (!playerReq.MoveNext())
        {
            yield return null;
        }
        while (!scene.isLoaded)
        {
            yield return null;
        }
        boxer.SetFighter(playerReq.asset);
        Play(config);
        if (UIManager.Instance != null)
        {
            UIManager.Instance.HideLoadingScreen();
        }
        if (!Application.isEditor)
        {
            // Keeps the device screen from dimming while the minigame runs.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
    }

    protected IEnumerator WaitCollisionAndSpawnTarget()
    {
        // The do-while always waits at least one frame, then until the fighter is idle, before the
        // tracker picks the next delay.
        do
        {
            yield return null;
        }
        while (!boxer.IsIdle);
        respawnTimer = GetComponent<MinigameTracker>().secondsToBeat(minRespawnInterval, maxRespawnInterval);
    }

    protected IEnumerator SpawnTargets()
    {
        // The first target waits for the tracker's next beat, so spawns line up with it.
        float timeLeft = GetComponent<MinigameTracker>().secondsToNextBeat();
        while (timeLeft > 0f)
        {
            timeLeft -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        CreateRandomTarget();
        // The loop runs while gameTime is still zero, so it can end below zero; the clamp after
        // the loop resets it to 0.
        while (gameTime >= 0f)
        {
            gameTime -= Time.deltaTime;
            if (respawnTimer > 0f)
            {
                respawnTimer -= Time.deltaTime;
                // Example: with respawnTimer at 0.3 and 0.2-second frames, it reads 0.1 and then
                // -0.1, creating one target on the second frame.
                if (respawnTimer <= 0f)
                {
                    CreateRandomTarget();
                }
            }
            yield return new WaitForEndOfFrame();
        }
        gameTime = 0f;
        while (targetSpawned > 0)
        {
            yield return new WaitForEndOfFrame();
        }
        // If OnQuit already cleared running, GameOver is not started.
        if (running)
        {
            StartCoroutine("GameOver");
        }
    }

    protected abstract void CreateRandomTarget();
}
