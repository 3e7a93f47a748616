/*
 * Runs one boxing match in a Unity scene. It loads both gladiators, wires the fighter controllers,
 * cameras, HUD and crowd to a BoxingRules.BattleLogic instance, then drives the match through a
 * frame-based state machine from intro to results upload. Each Update first runs the timers (one
 * countdown, plus the battle clock, which only advances in the fight and knockout states) and then
 * applies any state change requested with ChangeState. A state's enter handler therefore runs on
 * the frame after the request, and its tick handler on later frames. Animation callbacks such as
 * OnBoxerHit, OnBoxerDodge and OnBoxerKORecovered feed the rules and the HUD during interactive
 * play. A skip instead finishes the match at once with a headless exchange-by-exchange simulation
 * and jumps to EXIT, which sends the serialized results as a command before the fighters are torn
 * down.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class BoxingSimulation : MonoBehaviour
{
    /// <summary>
    /// Normal flow is INTRO, MATCH_START, optionally TUTORIAL, then ROUND_START, ROUND_SIM,
    /// possibly KNOCKOUT_SCENE, ROUND_END and END_ROUND_RECOVERY, looping back to ROUND_START until
    /// MATCH_END and EXIT. CHANGE_SCENE is a holding state used by FadeToState while the screen
    /// fader runs.
    /// </summary>
    public enum InternalState
    {
        NONE,
        INTRO,
        TUTORIAL,
        MATCH_START,
        MATCH_END,
        ROUND_START,
        ROUND_SIM,
        ROUND_END,
        KNOCKOUT_SCENE,
        FIGHT_SCENE,
        END_ROUND_RECOVERY,
        CHANGE_SCENE,
        EXIT
    };

    public HUDController hud;
    public SceneFader sceneFader;
    public CameraManager cameraMng;
    public float ringRadius;
    public Crowd crowd;
    public Referee referee;
    public AudioSource backgroundMusic;

    /// <summary>
    /// Init fills index 0 with the player and index 1 with the opponent, and the code reaches the
    /// other fighter with index ^ 1 throughout, so the array must hold exactly these two entries.
    /// </summary>
    [SerializeField]
    private FighterController[] fighters;

    public GladiatorAttackDefenseData attackData;
    public SimulationParams simParams;
    public bool simStarted;
    public bool simPaused;
    public bool skipped;

    public bool showTutorial { get; private set; }
    public SimulationConfig simConfig { get; private set; }
    public SimulationParams data;
    public Transform playerNAV;
    public Transform opponentNAV;
    /// <summary>
    /// Time scale applied when a boxer dodges. UpdateTimers eases it back toward 1 with
    /// slowMoUpTime whenever the simulation is not paused.
    /// </summary>
    public float slowMoValue;
    public float slowMoUpTime;

    public CombatTutorial tutorial;
    public ParticleSystem celebrationParticles;

    /// <summary>
    /// Given to GladiatorLoader in LoadData before the two gladiators load, and detached again in
    /// OnDestroy.
    /// </summary>
    private RecycleBin<GameObject> gladiatorsBin;

    private ChallengeBattle _battle;
    private BoxingRules.StrategyAI aiStrategy;
    private BoxingRules.BattleLogic battleLogic;
    /// <summary>
    /// Seconds left, after a knocked-down boxer gets up, before play resumes. EnterKoScene sets it
    /// to -1 so the countdown in UpdateKoScene stays inactive until OnBoxerKORecovered starts it.
    /// </summary>
    internal float extraKoCount;
    /// <summary>
    /// Set by UpdateKoScene when a recovered knockdown returns to ROUND_SIM. UpdateRoundSim
    /// consumes it once through ResetToCenter, which clears it.
    /// </summary>
    internal bool resetToCenter;
    
    public float simCountdown
    {
        get
        {
            // Seconds left in the current round; for example, a ROUND_TIME of 180 with roundTime
            // at 45.5 gives 134.5.
            return data.ROUND_TIME - battleLogic.roundTime;
        }
    }

    public bool needConfirmToSkip
    {
        get
        {
            // Skips during the intro or the between-round recovery only stop the intro or hide the
            // GUI, so only a mid-match skip in interactive mode, which ends the whole match, is
            // flagged as needing confirmation.
            return battleLogic.interactiveSim && _currentState != InternalState.INTRO && _currentState != InternalState.END_ROUND_RECOVERY;
        }
    }

    public bool canSkipMatch
    {
        get
        {
            // Once the match has ended or results are being sent, OnSkip does nothing, so skipping
            // is reported as unavailable.
            return _currentState != InternalState.MATCH_END && _currentState != InternalState.EXIT;
        }
    }

    public FighterController GetFighterController(int index)
    {
        return fighters[index];
    }

    public BoxingRules.BattleLogic Logic
    {
        get
        {
            return battleLogic;
        }
    }

    public ChallengeBattle Battle
    {
        get
        {
            return _battle;
        }
    }

    public ChallengeMatchResults Results
    {
        get
        {
            return _battle.results;
        }
    }

    /// <summary>
    /// This method is called when the user taps the 'Skip' button of the screen.
    /// If the sumilation has already started, it will be interrupted as soon as possible.
    /// </summary>
    public void SkipSim()
    {
        // What a skip does depends on the current state; see OnSkip.
        OnSkip();
    }

    /// <summary>
    /// Pauses the simulation. Time scale is set to 0 and the audio listener is paused
    /// </summary>
    public void Pause()
    {
        Time.timeScale = 0.0f;
        simPaused = true;
        AudioListener.pause = true;
    }

    /// <summary>
    /// Resumes the simulation. The time scale is set to 1 and the audio listener is unpaused.
    /// </summary>
    public void Resume()
    {
        // Forcing 1 here also cancels any slow motion still easing back from a dodge.
        Time.timeScale = 1.0f;
        simPaused = false;
        AudioListener.pause = false;
    }

    public void UseKoRestore(ShopItem item)
    {
        if (item != null)
        {
            // Applies the item to the player (fighter1) at the current round time. The resulting
            // actions go into figtherActions, which UpdateEndRoundRecovery drains into HUD events.
            battleLogic.fightItems.RestoreKOWithItem(battleLogic.roundTime, _battle.fighter1, item, battleLogic.figtherActions);
            // Accumulated with OR, so a single sponsored item marks the whole match result.
            _battle.results.useSponsored |= item.sponsored;
        }
        else
        {
            DbgUtil.Error("Null item when used to restore Ko");
        }

        // Runs even for a null item, so the recovery screen always closes and the one-second timer
        // set by HideRecoveryGUI can move on to the next round.
        HideRecoveryGUI();
    }

    private void Awake()
    {
        showTutorial = false;
        simStarted = false;
        simPaused = false;
        skipped = false;
        battleLogic = new BoxingRules.BattleLogic();
        aiStrategy = new BoxingRules.StrategyAI();
        gladiatorsBin = new RecycleBin<GameObject>(2, "Gladiators");
        _currentState = InternalState.NONE;

        // Keeps audio audible when the scene is loaded without its own listener; Pause and Resume
        // act on the global AudioListener.pause flag.
        if (FindObjectOfType<AudioListener>() == null)
        {
            gameObject.AddComponent<AudioListener>();
        }
    }

    private void Start()
    {
        // Without a GameManager nothing loads automatically, and TestStart must be called with a
        // config.
        if (GameManager.Instance != null)
        {
            StartCoroutine(LoadData(GameManager.Instance.BattleConfig));
        }
    }

    private void OnDestroy()
    {
        GladiatorLoader instance = SingletonMonobehavior<GladiatorLoader>.Instance;

        if (instance != null)
        {
            // Both loaded targets are returned to the loader, and the bin set in LoadData is
            // detached so the loader no longer refers to this component's pool.
            instance.DisposeGladiator(fighters[0].target);
            instance.DisposeGladiator(fighters[1].target);
            instance.SetGladiatorBin(null);
        }
    }

    public void TestStart(SimulationConfig config)
    {
        // Same loading path as Start, but with a caller-supplied config instead of
        // GameManager.Instance.BattleConfig.
        StartCoroutine(LoadData(config));
    }

    public void Init(SimulationConfig config, GameObject player, GameObject opponent)
    {
        GameDatabase db = Singleton<GameDatabase>.Instance;
        BoxingRules.ScoreSystem scoreSystem = new BoxingRules.ScoreSystem();
        BoxingRules.CombatTables combatTables = new BoxingRules.CombatTables();

        // The score system and combat tables are rebuilt for every match and handed to battleLogic
        // below, before battleLogic.Init runs.
        scoreSystem.Load(db.LoadText("DB_ScoreSystem.txt"));
        combatTables.Load();

        simConfig = config;

        // Only challenge mode can show the combat tutorial. While it is shown the battle clock is
        // frozen (canAdvanceTime false) until OnTutorialCompleted sets it back.
        if (config.mode == SimulationConfig.SimulationMode.ChallengeMode)
        {
            showTutorial = config.showCombatTutor;
            battleLogic.canAdvanceTime = !showTutorial;
        }
        else
        {
            showTutorial = false;
            battleLogic.canAdvanceTime = true;
        }

        _battle = config.currentChallenge.CurrentBattle;

        simParams.FromCSV(db.LoadText("CR_Params.txt"));
        aiStrategy.FromCSV(db.LoadText("CR_StrategyAI.txt"));

        tutorial = GetComponent<CombatTutorial>();
        // Challenge mode plays interactively through animation callbacks; other modes are flagged
        // non-interactive for BattleLogic, and betting mode gets its own flag.
        battleLogic.interactiveSim = config.mode == SimulationConfig.SimulationMode.ChallengeMode;
        battleLogic.bettingMode = config.mode == SimulationConfig.SimulationMode.BettingMode;
        battleLogic.tutorialMode = config.tutorialMode;
        battleLogic.scoreSystem = scoreSystem;
        battleLogic.combatTables = combatTables;
        battleLogic.strategyAI = aiStrategy;
        battleLogic.Init(_battle, simParams);

        // Each controller gets its model from the battle by index and a NAV transform, then the
        // two are cross-linked as opponents and pointed back at this simulation for callbacks.
        fighters[0].Init(player, _battle.GetFighter(0), playerNAV);
        fighters[1].Init(opponent, _battle.GetFighter(1), opponentNAV);
        fighters[0].opponent = fighters[1];
        fighters[1].opponent = fighters[0];
        fighters[0].CombatController = this;
        fighters[1].CombatController = this;

        // The strategy camera follows the player and frames the opponent as the sparring target.
        cameraMng.strategyCamera.mainTarget = player.transform;
        cameraMng.strategyCamera.sparring = opponent.transform;

        hud.InitBattle();
        CombatAnalytics.StartMatch();
    }

    public void Play()
    {
        backgroundMusic.Play();
        crowd.enabled = true;
        // Requests INTRO; the intro itself starts on the next Update when UpdateInternalState
        // enters the state.
        ChangeState(InternalState.INTRO);
    }

    private void StopMusic()
    {

    }

    public void ShowMatchResults()
    {
        crowd.enabled = false;

        // Called from the completion callback of the results command in EnterExitScene, after the
        // results have been sent.
        if (JukeBox.Get())
        {
            JukeBox.Get().FadeOutMusic(true);
        }

        fighters[0].ResetTarget();
        fighters[1].ResetTarget();

        fighters[0].gameObject.SetActive(false);
        fighters[1].gameObject.SetActive(false);

        // Uses the loader instance without a null check, unlike OnDestroy.
        SingletonMonobehavior<GladiatorLoader>.Instance.DisposeGladiator(fighters[0].target);
        SingletonMonobehavior<GladiatorLoader>.Instance.DisposeGladiator(fighters[1].target);

        if (GameManager.Instance != null)
        {
            GameManager.Instance.UnloadLoadSimulation();
        }
    }

    public void HideRecoveryGUI()
    {
        if (simConfig.mode == SimulationConfig.SimulationMode.ChallengeMode)
        {
            hud.HideRecoveryGUI();
        }

        // Restarting the one-second timer lets OnTimerExpired in END_ROUND_RECOVERY move to
        // ROUND_START once the recovery HUD reports it is hidden.
        waitForSeconds = 1.0f;
    }

    private IEnumerator LoadData(SimulationConfig sceneData)
    {
        Scene scene = SceneManager.GetActiveScene();
        GladiatorLoader loader = SingletonMonobehavior<GladiatorLoader>.Instance;
        ChallengeBattle battle = sceneData.currentChallenge.CurrentBattle;
        Fighter player = battle.fighter1;
        Fighter opponent = battle.fighter2;

        // The bin must be set before the load requests start so both gladiators are created
        // through it.
        loader.SetGladiatorBin(gladiatorsBin);

        LoadAssetRequest playerReq = loader.LoadFullGladiatorAsync(player);

        LoadAssetRequest opponentReq = loader.LoadFullGladiatorAsync(opponent);

        // Because of the short-circuit ||, opponentReq.MoveNext is only evaluated on frames where
        // playerReq.MoveNext returns true. The loop ends only when both return true in the same
        // check.
        while (!playerReq.MoveNext() || !opponentReq.MoveNext())
        {
            yield return null;
        }

        // Init looks up scene objects and components, so it waits until the active scene reports
        // itself as loaded.
        while (!scene.isLoaded)
        {
            yield return null;
        }

        Init(sceneData, playerReq.asset, opponentReq.asset);
        Play();

        // A quarter-second pause after Play before the loading screen is hidden.
        yield return new WaitForSeconds(0.25f);

        if (UIManager.Instance != null)
        {
            UIManager.Instance.HideLoadingScreen();
        }

        // Keeps a device screen from dimming during the match; editor runs are left unchanged.
        if (!Application.isEditor)
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
    }

    private void ResetToCenter()
    {
        // Used after a recovered knockdown: both boxers return to the ring center in combat mode,
        // the strategy camera and bar come back, and the screen is faded in instantly.
        fighters[0].RingCenter();
        fighters[1].RingCenter();
        fighters[0].DoCombat();
        fighters[1].DoCombat();
        cameraMng.ActivateStrategyCamera();
        sceneFader.EnterScene(0f, 0f);
        resetToCenter = false;
        hud.ActivateStrategyBar(true);
    }

    private void Update()
    {
        // Timers run before the state machine, so a ChangeState issued when a timer expires is
        // applied by UpdateInternalState in the same frame.
        UpdateTimers();
        UpdateInternalState();
    }

    private float Sim_AttackTime(Fighter fa, Fighter fb, BoxingRules.AIParams faAI)
    {
        float attackTime;

        // Headless timing for one fighter's next attack. An instant attack takes 0 seconds; an
        // attack inside a running sequence uses SequenceAttackTime; otherwise a new sequence
        // length is rolled and the time comes from MoveBoxers.
        int instantTime = faAI.InstantProb(fa.numAttacks, fb.numAttacks);

        // A probability above 100 always triggers without rolling; for example, with 30 a D100
        // roll below 30 makes the attack instant.
        if (instantTime > 100 || battleLogic.D100() < instantTime)
        {
            fa.numInstantAttacks++;
            attackTime = 0;
        }
        else if (fa.attackInSequence > 0)
        {
            attackTime = battleLogic.SequenceAttackTime(fa);
        }
        else
        {
            // Starts a new attack sequence whose length is rolled between the AI's minimum and
            // maximum. Sim_Round decrements it once per attack this fighter lands.
            fa.attackInSequence = battleLogic.Rng.Range(faAI.AI_MIN_ATT_SEQ, faAI.AI_MAX_ATT_SEQ);
            attackTime = battleLogic.MoveBoxers(fa, fb);
        }

        return attackTime;
    }

    private int Sim_ChooseFighterInAttack()
    {
        int fighterIndex = 0;

        // A coin flip only decides which fighter is asked first and who wins ties; the attacker is
        // the one with the shorter attack time.
        if (battleLogic.D100() < 50)
        {
            fighterIndex = 0;
        }
        else
        {
            fighterIndex = 1;
        }

        Fighter fa = battleLogic.GetFighter(fighterIndex);
        Fighter fb = battleLogic.GetFighter(fighterIndex ^ 1);
        BoxingRules.AIParams faAI = fa.aiParams;
        BoxingRules.AIParams fbAI = fb.aiParams;

        // Both fighters' times are computed even though only one attacks, so side effects in
        // Sim_AttackTime (instant-attack counts, new sequence lengths) apply to both.
        float time1 = Sim_AttackTime(fa, fb, faAI);
        float time2 = Sim_AttackTime(fb, fa, fbAI);

        // The battle clock moves forward by the winning time. For example, times of 1.2 and 0.8
        // advance it 0.8 and return the second fighter; equal times go to the coin-flip fighter.
        if (time2 < time1)
        {
            battleLogic.AdvanceTime(time2);
            return fb.index;
        }

        battleLogic.AdvanceTime(time1);
        return fa.index;
    }

    private void Sim_Round()
    {
        // One exchange per pass until the round clock reaches ROUND_TIME or a knockout ends the
        // match; the clock only moves through AdvanceTime in Sim_ChooseFighterInAttack.
        while (battleLogic.roundTime < battleLogic.consts.ROUND_TIME && !battleLogic.ko)
        {
            int attackFighterIndex = Sim_ChooseFighterInAttack();
            int defenseFighterIndex = attackFighterIndex ^ 1;
            Fighter attackFighter = battleLogic.GetFighter(attackFighterIndex);
            Fighter defenseFighter = battleLogic.GetFighter(defenseFighterIndex);

            if (attackFighter.attackInSequence > 0)
            {
                attackFighter.attackInSequence--;
            }

            battleLogic.SelectRandomAIAttack(attackFighter, defenseFighter);
            battleLogic.StartNewAttack(attackFighter);

            // missDefProb is used as the chance that the defender makes no defense at all; 100 or
            // more skips the roll, otherwise a D100 roll at or below it leaves the defense as
            // None.
            int p_hit = defenseFighter.missDefProb;

            if (p_hit >= 100 || battleLogic.D100() <= p_hit)
            {
                defenseFighter.defense = BoxingRules.Strategy.None;
            }
            else
            {
                battleLogic.SelectRandomAIDefense(defenseFighter, attackFighter);
                battleLogic.StartNewDefense(defenseFighter);
            }

            int damage = battleLogic.DamageAndKo(defenseFighter, attackFighter.attackData, defenseFighter.defenseData);
            int attackDamageClass = ClassifyDamageForAttack(attackFighter, defenseFighter, damage);
            battleLogic.UpdateScore(attackFighter, attackDamageClass);
            battleLogic.RestoreKo(attackFighter);
            battleLogic.RestoreEnergyInAttack(attackFighter);

            // The defender's recovery only happens when the match is not over. A knockdown this
            // exchange (koHit without ko) gets the after-KO HP recovery and clears koHit,
            // otherwise the normal restores apply.
            if (!battleLogic.ko)
            {
                if (battleLogic.koHit)
                {
                    battleLogic.HpRecoveryAfterKO(defenseFighter);
                    battleLogic.koHit = false;
                }
                else
                {
                    battleLogic.RestoreKo(defenseFighter);
                    battleLogic.RestoreEnergyInDefense(defenseFighter);
                }
            }

            // Per-exchange attack and defense data are cleared so the next exchange starts from
            // fresh values.
            attackFighter.attackData.Reset();
            defenseFighter.defenseData.Reset();
        }
    }

    private void CompletePendingActions()
    {
        int fighterIdx;

        // Finds an attack still in progress when the match is skipped; if both are attacking,
        // fighter 0 is checked first.
        if (fighters[0].isAttacking)
        {
            fighterIdx = 0;
        }
        else if (fighters[1].isAttacking)
        {
            fighterIdx = 1;
        }
        else
        {
            fighterIdx = -1;
        }

        if (fighterIdx >= 0)
        {
            //UPDATE SCORE IF HIT HASN'T BEEN COMPUTED
            if (!fighters[fighterIdx].fighterModel.attackData.hitComputed)
            {
                // Scores the in-flight hit only when its damage has not already been applied by
                // OnBoxerHit, so a skipped hit is neither lost nor counted twice.
                int damageDelt = battleLogic.DamageAndKo(fighters[fighterIdx ^ 1].fighterModel, fighters[fighterIdx].fighterModel.attackData, fighters[fighterIdx ^ 1].fighterModel.defenseData);
                int attackDamageClass = ClassifyDamageForAttack(fighters[fighterIdx].fighterModel, fighters[fighterIdx ^ 1].fighterModel, damageDelt);
                battleLogic.UpdateScore(fighters[fighterIdx].fighterModel, attackDamageClass);
            }

            battleLogic.RestoreKo(fighters[fighterIdx].fighterModel);
            battleLogic.RestoreEnergyInAttack(fighters[fighterIdx].fighterModel);

            // When this hit caused a knockdown, the defender's restores are left out.
            if (!battleLogic.koHit)
            {
                battleLogic.RestoreKo(fighters[fighterIdx ^ 1].fighterModel);
                battleLogic.RestoreEnergyInAttack(fighters[fighterIdx ^ 1].fighterModel);
            }
        }

        // A pending knockdown that is not a full KO jumps the clock past the count. Inside the
        // knockout scene only the remaining part is added, for example a 6 s recovery time with
        // koKounter at 2.5 advances 3.5 s.
        if (battleLogic.koHit && !battleLogic.ko)
        {
            if (_currentState == InternalState.KNOCKOUT_SCENE)
            {
                float time = battleLogic.fighterKO.defenseData.koRecovery.recoveryTime - koKounter;
                battleLogic.AdvanceTime(time);
            }
            else
            {
                battleLogic.AdvanceTime(battleLogic.fighterKO.defenseData.koRecovery.recoveryTime);
            }

            battleLogic.koHit = false;
        }
    }

    #region PUBLIC INTERFACE

    public void ContinueMatchSimulation()
    {
        // From here on the match is simulated headlessly, so animation callbacks no longer drive
        // scoring.
        battleLogic.interactiveSim = false;
        battleLogic.simulated = true;

        if (!battleLogic.ko)
        {
            // If no round has begun yet, one is set up before simulation.
            if (battleLogic.roundNo == 0)
            {
                battleLogic.InitNewRound();
            }

            CompletePendingActions();

            // Plays out the remaining rounds until roundNo passes NUM_ROUNDS or a knockout is set.
            // Each finished round gets the between-round HP recovery unless it was the last one.
            while (battleLogic.roundNo <= battleLogic.consts.NUM_ROUNDS && !battleLogic.ko)
            {
                Sim_Round();
                battleLogic.EndRound();

                if (!battleLogic.ko)
                {
                    if (battleLogic.roundNo < battleLogic.consts.NUM_ROUNDS)
                    {
                        battleLogic.HpRecoveryEndRound(battleLogic.GetFighter(0));
                        battleLogic.HpRecoveryEndRound(battleLogic.GetFighter(1));
                    }

                    battleLogic.InitNewRound();
                }
            }
        }
        else
        {
            // With a knockout already set, only the current round is closed before results are
            // computed.
            battleLogic.EndRound();
        }

        battleLogic.ComputeMatchResults();
    }

    public void OnApplicationWillExit()
    {
        Pause();
    }

    public void OnApplicationResume()
    {
        Resume();
    }

    public void OnSkip()
    {
        // An intro skip only cuts the intro short and starts the match, marking skip1 in the
        // results.
        if (_currentState == InternalState.INTRO)
        {
            GetComponent<CombatIntro>().Stop();
            Results.skip1 = true;
            CombatAnalytics.Skip(simConfig.mode);
            OnIntroCompleted();
        }
        else if (_currentState == InternalState.END_ROUND_RECOVERY)
        {
            // During the recovery screen, skip just closes it.
            HideRecoveryGUI();
        }
        else if (!skipped && _currentState != InternalState.MATCH_END && _currentState != InternalState.EXIT)
        {
            // A mid-match skip happens at most once: the rest of the match is simulated instantly
            // and the results go straight to EXIT. State changes are frame-based, so EXIT is still
            // entered with the time scale at 0.
            skipped = true;
            Results.skip2 = true;
            ContinueMatchSimulation();
            simPaused = true;
            simStarted = false;
            Time.timeScale = 0;
            CombatAnalytics.SkipSecond(simConfig.mode);
            ChangeState(InternalState.EXIT);
        }
    }

    public void OnNextRound()
    {
        if (_currentState == InternalState.END_ROUND_RECOVERY)
        {
            HideRecoveryGUI();
        }
    }

    public void OnIntroCompleted()
    {
        ChangeState(InternalState.MATCH_START);
    }

    public void OnTutorialCompleted()
    {
        // Re-enables the skip button disabled in EnterTutorial, and lets the battle clock run
        // again.
        hud.skipBtn.GetComponent<Collider>().enabled = true;
        sceneFader.EnterScene(0.1f);
        battleLogic.canAdvanceTime = true;
    }

    public void OnStartTutorialMatch()
    {
        // Fades in and goes to ROUND_START once the fader finishes, through CHANGE_SCENE.
        FadeToState(InternalState.ROUND_START, false, 0.5f);
    }

    public void OnBoxerDodge(Fighter defenseFighter)
    {
        if (!skipped)
        {
            // Slow motion starts at the dodge and is eased back to normal speed in UpdateTimers.
            Time.timeScale = slowMoValue;
            crowd.OnHitEvent(defenseFighter.index == 0);
            NotifyDodged(defenseFighter);
        }
    }

    public void OnBoxerHit(FighterController attackController, FighterController defenseController)
    {
        if (skipped)
        {
            return;
        }

        DefenseData defenseData = defenseController.fighterModel.defenseData;
        AttackData attackData = attackController.fighterModel.attackData;
        Fighter defenseFighter = defenseController.fighterModel;

        // DamageAndKo is computed before the missed check; a miss deals no damage and gets no KO
        // evaluation.
        int damage = battleLogic.DamageAndKo(defenseFighter, attackData, defenseData);

        // Only a landed attack reaches scoring, camera shake and HUD effects; a miss only plays
        // the miss reaction.
        if (!attackData.missed)
        {
            int damageRatio = DamageRatio(attackController.fighter,
                                          defenseController.fighter,
                                          damage);

            battleLogic.UpdateScore(attackController.fighter, ClassifyDamageForAttack(attackController.fighter, defenseController.fighter, damage));

            // Shake strength by priority: 100 for a knockdown, twice the damage ratio for a super
            // attack, the ratio for a super defense, and the ratio for any other damaging hit. The
            // crowd reacts only to the first three.
            if (battleLogic.koHit)
            {
                crowd.OnHitEvent(defenseFighter.index == 0);
                cameraMng.strategyCamera.Shake(100);
            }
            else if (attackController.fighterModel.attackData.superAttack.bonus > 0)
            {
                crowd.OnHitEvent(defenseFighter.index == 0);
                cameraMng.strategyCamera.Shake(damageRatio * 2);
            }
            else if (defenseController.fighterModel.defenseData.superDefense.bonus > 0)
            {
                crowd.OnHitEvent(defenseFighter.index == 0);
                cameraMng.strategyCamera.Shake(damageRatio);
            }
            else if (damage > 0)
            {
                cameraMng.strategyCamera.Shake(damageRatio);
            }

            if (damage > 0)
            {
                NotifyDamage(attackController, defenseController, damage);
            }

            // The damage ratio is a 0-100 scale here, so multiplying by 0.01 passes it as a
            // fraction, for example 40 becomes 0.4.
            defenseController.OnHit(attackData.attackId, damage, damageRatio * 0.01f, battleLogic.ko, battleLogic.koHit, attackData.superAttack.bonus > 0);

            if (battleLogic.koHit)
            {
                hud.ActivateStrategyBar(false);
            }

            // Blood splats appear only when the human fighter takes damage with no base guarding
            // and no dodge.
            if (defenseController.fighter.IsHuman && damage > 0 &&
                defenseData.baseGuarding == 0 && !defenseData.dodge.dodged)
            {
                hud.ShowSplats();
            }
        }
        else
        {
            defenseController.OnMissedAttack();
            NotifyMissed(attackController.fighterModel);
        }
    }

    public void OnFlyerOut()
    {
        // In ROUND_START both boxers are marked ready and a near-zero timer is set, so the next
        // UpdateTimers expires it and moves to ROUND_SIM. In MATCH_END the timer is restarted at
        // one second before EXIT.
        if (_currentState == InternalState.ROUND_START)
        {
            GetFighterController(0).readyToFight = true;
            GetFighterController(1).readyToFight = true;
            waitForSeconds = 0.001f;
        }
        else if (_currentState == InternalState.MATCH_END)
        {
            waitForSeconds = 1f;
        }
    }

    public void OnBoxerKO(FighterController defenseController)
    {
        crowd.Surprise();
        cameraMng.strategyCamera.SetKoTarget(defenseController);
    }

    public void OnBoxerKORecovered(FighterController controller)
    {
        // The crowd cheers when the player (index 0) gets up and boos when the opponent does.
        if (controller.fighterModel.index == 0)
        {
            crowd.Cheer();
        }
        else
        {
            crowd.Booo();
        }

        // Starts the extra-time countdown that UpdateKoScene uses to leave the knockout scene, and
        // clears all knockout flags so the round can go on.
        extraKoCount = data.KO_RECOVERY_MAX_EXTRA_TIME;
        battleLogic.fighterKO = null;
        battleLogic.koHit = false;
        battleLogic.ko = false;
        NotifyRecovery(controller.fighterModel);
    }

    #endregion PUBLIC INTERFACE

    #region STATE_MACHINE

    /// <summary>
    /// Single countdown shared by all states. OnTimerExpired runs when it crosses zero from a
    /// positive value, and a value of zero or below leaves it idle until it is set again.
    /// </summary>
    private float waitForSeconds = 0.0f;
    /// <summary>
    /// Starts at 0, so the first UpdateEndMatch tick pushes it below zero and triggers the crowd
    /// reaction. It only decreases afterward, so the reaction fires once.
    /// </summary>
    private float announceWinTimer = 0.0f;
    private float stateTime;
    /// <summary>
    /// Seconds spent in the current knockout scene, reset in EnterKoScene. CompletePendingActions
    /// uses it to work out how much of the count remains.
    /// </summary>
    private float koKounter;
    private InternalState _currentState = InternalState.NONE;
    private InternalState _wantedState = InternalState.NONE;
    /// <summary>
    /// Target state held while CHANGE_SCENE waits for the fader.
    /// </summary>
    private InternalState _nextState = InternalState.NONE;
    private int koExtraCount = 0;


    public void ChangeState(InternalState state)
    {
        // Only records the request; UpdateInternalState applies it on the next state update.
        // Several calls before then leave only the last one.
        if (state != _currentState)
        {
            _wantedState = state;
        }
    }

    public void FadeToState(InternalState state, bool exit, float fadeTime = 0f)
    {
        // Starts a fade out (exit) or fade in and parks the machine in CHANGE_SCENE.
        // UpdateChangeScene then switches to the stored state when the fader stops.
        _nextState = state;

        if (exit)
        {
            sceneFader.ExitScene(fadeTime, 1f);
        }
        else
        {
            sceneFader.EnterScene(fadeTime);
        }

        ChangeState(InternalState.CHANGE_SCENE);
    }

    private void UpdateInternalState()
    {
        // A pending change runs the enter handler instead of a tick, so a state never gets an
        // enter and a tick in the same frame.
        if (_wantedState != _currentState)
        {
            _currentState = _wantedState;
            OnEnterState(_currentState);
        }
        else
        {
            OnTickState(_currentState);
        }
    }

    private void UpdateTimers()
    {
        // Uses scaled delta time, so the countdown stops while Time.timeScale is 0 and runs slower
        // during slow motion.
        if (waitForSeconds > 0)
        {
            waitForSeconds -= Time.deltaTime;

            if (waitForSeconds <= 0)
            {
                OnTimerExpired();
            }
        }

        // The battle clock advances only while fighting or in a knockout scene, and also follows
        // the scaled time.
        switch (_currentState)
        {
            case InternalState.ROUND_SIM:
            case InternalState.KNOCKOUT_SCENE:
            case InternalState.FIGHT_SCENE:
                {
                    battleLogic.AdvanceTime(Time.deltaTime);
                    break;
                }

            default:
                {
                    break;
                }
        }

        // Eases slow motion back toward normal speed every frame until the time scale reaches 1.
        if (!simPaused && Time.timeScale < 1.0f)
        {
            Time.timeScale = AnimUtils.CrossFadeUp(Time.timeScale, slowMoUpTime);
        }
    }

    private void OnTimerExpired()
    {
        // Only four states react to the timer; in others an expiry does nothing.
        switch (_currentState)
        {
            case InternalState.MATCH_END:
                {
                    ChangeState(InternalState.EXIT);
                    break;
                }

            case InternalState.ROUND_START:
                {
                    ChangeState(InternalState.ROUND_SIM);
                    break;
                }

            case InternalState.ROUND_END:
                {
                    // Rounds before the last go to the recovery screen; after the last one the
                    // match ends.
                    if (battleLogic.round < data.NUM_ROUNDS)
                    {
                        ChangeState(InternalState.END_ROUND_RECOVERY);
                    }
                    else
                    {
                        ChangeState(InternalState.MATCH_END);
                    }
                    break;
                }

            case InternalState.END_ROUND_RECOVERY:
                {
                    // Waits for the recovery HUD to close. If it is still shown, the timer stays
                    // idle until HideRecoveryGUI restarts it.
                    if (!hud.recoveryHUD.IsShown)
                    {
                        ChangeState(InternalState.ROUND_START);
                    }
                    break;
                }
        }
    }

    private void OnEnterState(InternalState state)
    {
        // ROUND_SIM, FIGHT_SCENE, CHANGE_SCENE and NONE have no enter handler; ROUND_SIM and
        // CHANGE_SCENE do their work in OnTickState.
        switch (state)
        {
            case InternalState.INTRO:
                {
                    EnterIntro();
                    break;
                }

            case InternalState.TUTORIAL:
                {
                    EnterTutorial();
                    break;
                }

            case InternalState.MATCH_START:
                {
                    EnterMatchStart();
                    break;
                }

            case InternalState.MATCH_END:
                {
                    EnterEndMatch();
                    break;
                }

            case InternalState.ROUND_START:
                {
                    EnterRoundStart();
                    break;
                }

            case InternalState.ROUND_END:
                {
                    EnterRoundEnd();
                    break;
                }

            case InternalState.KNOCKOUT_SCENE:
                {
                    EnterKoScene();
                    break;
                }

            case InternalState.END_ROUND_RECOVERY:
                {
                    EnterEndRoundRecovery();
                    break;
                }

            case InternalState.EXIT:
                {
                    EnterExitScene();
                    break;
                }
        }
    }

    private void OnTickState(InternalState state)
    {
        switch (state)
        {
            case InternalState.CHANGE_SCENE:
                {
                    UpdateChangeScene();
                    break;
                }

            case InternalState.ROUND_SIM:
                {
                    UpdateRoundSim();
                    break;
                }

            case InternalState.END_ROUND_RECOVERY:
                {
                    UpdateEndRoundRecovery();
                    break;
                }

            case InternalState.KNOCKOUT_SCENE:
                {
                    UpdateKoScene();
                    break;
                }

            case InternalState.MATCH_END:
                {
                    UpdateEndMatch();
                    break;
                }

        }
    }

    private void UpdateChangeScene()
    {
        // The stored target is applied only after the fade has finished, and _nextState is cleared
        // so a stale target is not reused.
        if (!sceneFader.IsFading)
        {
            ChangeState(_nextState);
            _nextState = InternalState.NONE;
        }
    }

    private void EnterIntro()
    {
        hud.StartIntro();
        GetComponent<CombatIntro>().Play();
    }

    private void EnterTutorial()
    {
        // The skip button is blocked for the tutorial and restored in OnTutorialCompleted.
        hud.skipBtn.GetComponent<Collider>().enabled = false;
        tutorial.StartTutorial();
    }

    private void EnterMatchStart()
    {
        simPaused = false;
        simStarted = true;
        hud.MatchStart();
        cameraMng.ActivateCamera("EndRound");

        foreach (FighterController f in fighters)
        {
            f.Warmup();
        }

        // Goes to the tutorial, which ends with OnStartTutorialMatch moving to ROUND_START, or
        // starts the first round directly.
        if (showTutorial)
        {
            ChangeState(InternalState.TUTORIAL);
        }
        else
        {
            ChangeState(InternalState.ROUND_START);
        }
    }

    private void EnterRoundStart()
    {
        // A negative value keeps the timer idle, so the round waits until OnFlyerOut sets a timer
        // to move on to ROUND_SIM.
        waitForSeconds = -1.0f;
        battleLogic.InitNewRound();

        GetFighterController(0).RoundStart();
        GetFighterController(1).RoundStart();

        hud.RoundStart(battleLogic.round);
        cameraMng.ActivateStrategyCamera();

        AdsManager.Prefetch(AdsManager.TAG_KORECOVERY);
    }

    private void EnterRoundEnd()
    {
        // Closes the round in the rules, then sets END_ROUND_TIMER so OnTimerExpired goes to
        // recovery or match end.
        battleLogic.EndRound();
        GetFighterController(0).RoundEnd();
        GetFighterController(1).RoundEnd();

        cameraMng.ActivateCamera("EndRound");
        hud.RoundEnd(battleLogic.round);
        waitForSeconds = data.END_ROUND_TIMER;
        sceneFader.EnterScene(0f, 0f);
    }


    private void EnterKoScene()
    {
        // -1 keeps the post-recovery countdown off until OnBoxerKORecovered sets it.
        extraKoCount = -1f;
        koKounter = 0.0f;
        float time = battleLogic.fighterKO.defenseData.koRecovery.recoveryTime;
        FighterController fighter = fighters[battleLogic.fighterKO.index];

        // Only a knockdown the boxer can recover from starts the get-up animation with the rules'
        // recovery time; on a full knockout the boxer stays down.
        if(!battleLogic.ko)
        {
            fighter.RecoverFromKnocked(time);
        }

        FighterController other = fighters[battleLogic.fighterKO.index ^ 1];
        other.RingCorner();

        cameraMng.ActivateKnockoutCamera(fighter);
        sceneFader.EnterScene(0f, 0f);
        referee.RefeerStartCount();

        hud.ActivateStrategyBar(false);
        NotifyToTheMat(battleLogic.fighterKO);
    }

    private void UpdateKoScene()
    {
        koKounter += Time.deltaTime;

        // On a full knockout the announcement waits for KO_ANNOUNCE_TIME, then fades to MATCH_END
        // over 3 s. FadeToState moves to CHANGE_SCENE, so this runs only once.
        if (battleLogic.ko)
        {
            if (koKounter >= data.KO_ANNOUNCE_TIME)
            {
                hud.Knockout();
                crowd.Surprise();
                battleLogic.EndRound();
                FadeToState(InternalState.MATCH_END, true, 3.0f);
            }
        }
        else if (extraKoCount > 0.0f)
        {
            // After a recovery the extra time counts down, then play resumes with the boxers reset
            // to center, or the round ends if its time has run out.
            extraKoCount -= Time.deltaTime;

            if (extraKoCount <= 0.0f)
            {
                if (!battleLogic.CheckRoundCompleted())
                {
                    resetToCenter = true;
                    FadeToState(InternalState.ROUND_SIM, true, 0.0f);
                }
                else
                {
                    ChangeState(InternalState.ROUND_END);
                }
            }
        }
    }

    private void EnterExitScene()
    { 
        // Both branches serialize the same results dictionary to JSON and tear the scene down with
        // ShowMatchResults only when the command completes.
        Dictionary<string, object> results = Results.ToJSON();
        string resultStr = BC_Json.op.Serialize(results);
        ChallengeCommand cmd;

        if (simConfig.mode == SimulationConfig.SimulationMode.BettingMode)
        {
            cmd = new BettingSetResults(resultStr);

            cmd.OnComplete += (AsyncCommand obj) =>
            {
                // Betting results are passed on with whether the match was skipped mid-fight.
                Singleton<BettingManager>.Instance.OnBetResults(obj.Result, Results.skip2);
                ShowMatchResults();
            };
        }
        else
        {
            Challenge challenge = simConfig.currentChallenge;
            // Challenge results are stored locally before being sent with the challenge, character
            // and match identifiers.
            challenge.StoreCurrentMatchResults();
          
            cmd = new ChallengeSetResults(
                challenge.ChallengeId,
                challenge.CurrentCharacter.id,
                challenge.CurrentMatch,
                resultStr
                );

            cmd.OnComplete += (AsyncCommand a) =>
            {
                ShowMatchResults();
            };
        }

        cmd.Send();
    }

    private void EnterEndMatch()
    {
        // Results are computed again here, so a match that ends interactively gets its winner
        // without ContinueMatchSimulation.
        battleLogic.ComputeMatchResults();
        hud.MatchEnd();

        // A win plays the celebration with particles. A loss without a knockout shows a
        // celebration in the losing variant, and a loss by knockout keeps the current camera.
        if (Results.winner == MatchWinner.Player)
        {
            GetFighterController(0).InitForCelebration(true);
            cameraMng.ActivateCamera("Celebration");
            celebrationParticles.Play();
        }
        else if (!Results.ko)
        {
            GetFighterController(0).InitForCelebration(false);
            cameraMng.ActivateCamera("Celebration");
        }

        // Destroys don't work right away, use fake hide
        GetFighterController(1).gameObject.SetActive(false);
        GetFighterController(1).animator.Stop();
        GetFighterController(1).target.SetActive(false);

        sceneFader.EnterScene();
        // When this expires OnTimerExpired moves to EXIT, unless OnFlyerOut restarts it at one
        // second first.
        waitForSeconds = battleLogic.consts.CELEBRATION_TIMER;
    }

    private void UpdateEndMatch()
    {
        // See announceWinTimer: the cheer or boo fires on the first tick of MATCH_END.
        if (announceWinTimer >= 0f)
        {
            announceWinTimer -= Time.deltaTime;

            if (announceWinTimer < 0f)
            {
                if (_battle.Won())
                {
                    crowd.Cheer();
                }
                else
                {
                    crowd.Booo();
                }
            }
        }
    }

    private void UpdateRoundSim()
    {
        // Nothing is checked until the match has started, is not paused, and the rules report the
        // round as started.
        if (!simStarted || simPaused || !battleLogic.roundStarted)
        {
            return;
        }

        if(resetToCenter)
        {
            ResetToCenter();
        }

        // A knockdown leaves the round only once the fighter's controller reports it is knocked
        // out, so the knockdown animation has played before the knockout scene fades in.
        if (Logic.fighterKO != null && GetFighterController(battleLogic.fighterKO.index).knockout)
        {
            FadeToState(InternalState.KNOCKOUT_SCENE, true);
        }
        else if (battleLogic.CheckRoundCompleted() && !battleLogic.ko && battleLogic.fighterKO == null &&
                GetFighterController(0).isCombatState() && GetFighterController(1).isCombatState())
        {
            // The round ends only when its time is up, no knockdown is pending, and both boxers
            // are back in combat state.
            ChangeState(InternalState.ROUND_END);
        }
    }

    private void EnterEndRoundRecovery()
    {
        // Both fighters get their between-round HP recovery before the player's recovery offer is
        // decided.
        battleLogic.HpRecoveryEndRound(_battle.fighter2);
        battleLogic.HpRecoveryEndRound(_battle.fighter1);

        if (simConfig.mode == SimulationConfig.SimulationMode.ChallengeMode)
        {
            ShopProductProxy freeKoProduct = Singleton<GameDatabase>.Instance.ShopDB.GetFreeKoRecharge(_battle.fighter1.Weight);
            ShopItem itemToOffer = null;

            // An owned KO restore item is offered first. The free item is offered only when the
            // rules allow it and an ad for the KO recovery tag can be shown.
            if (_battle.fighter1.koRestoreItems != null && _battle.fighter1.koRestoreItems.Count > 0)
            {
                itemToOffer = _battle.fighter1.koRestoreItems[0];
            }
            else if (freeKoProduct != null && battleLogic.CanUseFreeKoRestore && AdsManager.CanShowTag(AdsManager.TAG_KORECOVERY))
            {
                itemToOffer = freeKoProduct.Details;
            }

            // The offer appears only when the player's HP percentage is at or below the item's
            // first action trigger. The second argument is true when no owned items exist, meaning
            // the free item is offered.
            if (itemToOffer != null && _battle.fighter1.hp.percentace <= itemToOffer.actions[0].descriptor.trigger)
            {
                hud.ShowRecoveryGUI(itemToOffer, _battle.fighter1.koRestoreItems == null || _battle.fighter1.koRestoreItems.Count == 0);
            }
            else
            {
                // Without an offer, a one-second timer leads on to the next round.
                waitForSeconds = 1;
            }
        }
        else
        {
            waitForSeconds = 1;
        }
    }

    private void UpdateEndRoundRecovery()
    {
        List<SimAction> figtherActions = battleLogic.figtherActions;

        // Takes one queued action per frame in FIFO order; each restarts the one-second timer, so
        // the next round begins a second after the last action is shown.
        if (figtherActions.Count > 0)
        {
            SimAction action = figtherActions[0];
            figtherActions.RemoveAt(0);

            // Item use consumes the item and updates its HUD slot; any other action is handled as
            // a RestoreEvent. Both refresh the fighter's hit-point display.
            if (action.GetType() == typeof(UseItemEvent))
            {
                UseItemEvent restore = action as UseItemEvent;
                GetFighterController(restore.fighter.index).UpdateHitPoints();

                NotifyUseRestoreItem(restore);
                waitForSeconds = 1f;
            }
            else
            {
                RestoreEvent restore = action as RestoreEvent;
                GetFighterController(restore.fighter.index).UpdateHitPoints();

                NotifyEndRoundRestore(restore);
                waitForSeconds = 1;
            }
        }
    }

    #endregion STATE_MACHINE

    #region STATS_TO_HUD

    public int DamageRatio(Fighter attackFighter, Fighter defenseFighter, int damage)
    {
        // Maps damage to a 0-100 scale within the attacker's expected range. For example, max 20,
        // min 8 and defender max defense 3 give a base of 5 and a span of 15, so 11 damage yields
        // (6 * 100) / 15 = 40 with integer division.
        int damageMax = attackFighter.damageInfo.maxAttack;
        int damageMin = attackFighter.damageInfo.minAttack;
        int defenseMax = defenseFighter.damageInfo.maxDefense;
        int range = damageMax;
        int baseValue;
        int value;

        // A negative maximum is raised to 1, and a base below zero is raised to 1.
        if (range < 0)
        {
            range = 1;
        }

        baseValue = damageMin - defenseMax;

        if (baseValue < 0)
        {
            baseValue = 1;
        }

        // A zero span returns 0 so the division below never divides by zero.
        if (baseValue == range)
        {
            return 0;
        }

        value = (damage - baseValue) * 100;
        range = range - baseValue;
        value = value / range;

        return value;
    }

    private int ClassifyDamageForAttack(Fighter attackFighter, Fighter defenseFighter, int damage)
    {
        // Thresholds from the HUD skin split the ratio into five hit types; the two lower bounds
        // are inclusive (<=) and the two upper ones exclusive (<).
        int value = DamageRatio(attackFighter, defenseFighter, damage);
        HUDEventSkin skin = hud.events.skin;

        if (value <= skin.weakest)
        {
            return (int)CombatAsset.HitTypes.Ugly;
        }
        else if (value <= skin.weak)
        {
            return (int)CombatAsset.HitTypes.Weak;
        }
        else if (value < skin.strong)
        {
            return (int)CombatAsset.HitTypes.Medium;
        }
        else if (value < skin.strongest)
        {
            return (int)CombatAsset.HitTypes.Strong;
        }
        else
        {
            return (int)CombatAsset.HitTypes.Critical;
        }
    }

    private int ClassifyDamageForDefense(Fighter attackFighter, Fighter defenseFighter, int damage)
    {
        // Same thresholds as ClassifyDamageForAttack, but numbered in reverse from the defender's
        // view: the weakest hit gives 4 and the strongest gives 0.
        int value = DamageRatio(attackFighter, defenseFighter, damage);
        HUDEventSkin skin = hud.events.skin;

        if (value <= skin.weakest)
        {
            return 4;
        }
        else if (value <= skin.weak)
        {
            return 3;
        }
        else if (value < skin.strong)
        {
            return 2;
        }
        else if (value < skin.strongest)
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }

    private void NotifyDamage(FighterController attackFighter, FighterController defenseFighter, int damage)
    {
        // Player attacks are shown as attack events classed by attack strength; opponent attacks
        // are shown as defense events for the player, using the reversed class.
        if (attackFighter.fighterModel.index == 0)
        {
            int hitType = ClassifyDamageForAttack(attackFighter.fighter, defenseFighter.fighter, damage);
            hud.events.OnBoxerAttack(attackFighter.fighterModel, attackFighter.fighterModel.attackData, damage, hitType);

            // Energy changes happen at numbers because otherwise would start to change earlier
            hud.events.EnergyBarDamage(defenseFighter.fighterModel, damage);
        }
        else
        {
            int hitType = ClassifyDamageForDefense(attackFighter.fighter, defenseFighter.fighter, damage);
            hud.events.OnBoxerDefense(defenseFighter.fighterModel, defenseFighter.fighterModel.defenseData, damage, hitType);

            // Energy changes happen at numbers because otherwise would start to change earlier
            hud.events.EnergyBarDamage(defenseFighter.fighterModel, damage);
        }

        // Shows bonus player in stacked bars AFTER hp has changed
        hud.FlashStat(Logic.GetDerivateStatPrimary("DamageBaseMax"), attackFighter.fighterModel.index);

        // Extra stats flash only for super attacks, super defenses and critical hits tied to an
        // item slot; an item slot of -1 or less means no item.
        if (attackFighter.fighterModel.attackData.superAttack.bonus > 0)
        {
            hud.FlashStat(Logic.GetDerivateStatPrimary("SuperAttack"), attackFighter.fighterModel.index);
        }

        hud.FlashStat(Logic.GetDerivateStatPrimary("GuardingBase"), defenseFighter.fighterModel.index);

        if (defenseFighter.fighterModel.defenseData.superDefense.bonus > 0)
        {
            hud.FlashStat(Logic.GetDerivateStatPrimary("SuperDefense"), defenseFighter.fighterModel.index);
        }

        if (attackFighter.fighterModel.attackData.critical.itemSlot >= 0)
        {
            hud.UseItem(attackFighter.fighterModel.index, attackFighter.fighterModel.attackData.critical.itemSlot);
        }
    }

    private void NotifyDodged(Fighter fighter)
    {
        // The dodging fighter's Dodge stat is flashed along with the event.
        hud.events.OnDodge(fighter);
        hud.FlashStat(Logic.GetDerivateStatPrimary("Dodge"), fighter.index);
    }

    private void NotifyMissed(Fighter fighter)
    {
        hud.events.OnMissed(fighter);
    }

    private void NotifyRecovery(Fighter fighter)
    {
        // Reports the HP restored by getting up, flashes both recovery stats, and marks a used
        // item slot if the recovery came from one.
        KORecoveryEvent koRecovery = fighter.defenseData.koRecovery;
        hud.SendMessage("KnockoutRecovery");
        hud.events.OnBoxerRecovery(fighter, koRecovery.hpRestored);
        hud.FlashStat(Logic.GetDerivateStatPrimary("KoRecovery"), fighter.index);
        hud.FlashStat(Logic.GetDerivateStatPrimary("HpRecoveryAfterKO"), fighter.index);

        if (koRecovery.itemSlot >= 0)
        {
            hud.UseItem(fighter.index, koRecovery.itemSlot);
        }
    }

    private void NotifyToTheMat(Fighter fighter)
    {
        // A boxer at zero HP is reported as knocked out; otherwise the knockdown is shown as a
        // critical hit with the attacker's stats flashed.
        if (fighter.hp.current <= 0)
        {
            hud.events.OnBoxerKO();
        }
        else
        {
            hud.events.OnCriticalHit();
            Fighter other = _battle.GetFighter(fighter.index ^ 1);
            hud.FlashStat(Logic.GetDerivateStatPrimary("DamageBaseMax"), other.index);
            hud.FlashStat(Logic.GetDerivateStatPrimary("CriticalHit"), other.index);
        }
    }

    private void NotifyUseRestoreItem(UseItemEvent ev)
    {
        // The item is consumed from the fighter's slot, and the HUD slot is updated only when that
        // succeeds; the item event is shown either way.
        int itemSlot = _battle.GetFighter(ev.fighter.index).ItemSlot(ev.itemId);

        if (_battle.GetFighter(ev.fighter.index).UseItem(itemSlot))
        {
            hud.UseItem(ev.fighter.index, itemSlot);
        }

        hud.events.OnUseItem(ev);
    }

    private void NotifyEndRoundRestore(RestoreEvent ev)
    {
        hud.events.OnRestoreEndRound(ev);
    }

    public void NotifyHpRestore(Fighter fighter, int hpRestored)
    {
        // Zero or negative amounts produce no HUD event.
        if (hpRestored > 0)
        {
            hud.events.OnRestoreHp(fighter, hpRestored);
            hud.FlashStat(Logic.GetDerivateStatPrimary("HpRecovery"), fighter.index);
        }
    }

    #endregion STATS_TO_HUD
}
