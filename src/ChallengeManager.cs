/*
 * Keeps challenge state for each boxer, keyed by character id, and sends the server commands that
 * load, start, fight, complete, re-roll and quick-unlock challenges. Each public action builds a
 * command, adds arguments such as the last quoted price, and attaches a completion handler. That
 * handler parses the JSON reply, updates the boxer's BoxerChallenges record (mainly its current
 * challenge), applies costs, XP, belts and scores, and then raises one of the events. Initialize
 * must run before any lookup by level, because the category table stays null until then. Several
 * handlers act on the record of CharacterManager.CurrentCharacter(), so the current character must
 * still be the boxer the command was sent for.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using BC_Json;

public class ChallengeManager : Singleton<ChallengeManager> {
    //----------------------------------------------------------------
    //  Internal Data
    //----------------------------------------------------------------
    SortedList<string, ChallengeCategory> _categories   = null;
    /// <summary>
    /// One record per boxer, keyed by character id and created on demand by
    /// GetCreateBoxerChallenges; the 10 passed in the constructor is only the starting capacity.
    /// </summary>
    SortedList<string, BoxerChallenges> _boxerChallenges;

    //----------------------------------------------------------------
    //  Events
    //----------------------------------------------------------------
    public event Action           OnChallengesLoaded        = null;
    public event Action           OnChallengesUpdated       = null;
    public event Action<Challenge> OnChallengeStarted       = null;
    public event Action<Challenge> OnChallengeCompleted     = null;
    public event Action<Challenge> OnChallengeStartFailure  = null;
    public event Action<Challenge> OnMatchCompleted         = null;
    public event Action<Challenge> OnMatchStarted           = null;
    public event Action<Challenge> OnOpponentChanged        = null;
    public event Action<Challenge> OnQuickUnlock            = null;

    //----------------------------------------------------------------
    public void ResetState() {
        // Drops every boxer's record but keeps the category table, so Initialize does not need to
        // run again.
        this._boxerChallenges.Clear();
    }

    //----------------------------------------------------------------
    public void Initialize() {
        this._categories = new SortedList<string, ChallengeCategory>(GameDatabase.Instance.ChallengeCategories.Count);
        foreach (ChallengeCategory category in GameDatabase.Instance.ChallengeCategories) {
            // SortedList.Add throws on a duplicate key, so two categories sharing an id make
            // Initialize fail partway through.
            this._categories.Add(category.id, category);
        }
    }

    //----------------------------------------------------------------
    public ChallengeManager() {
        this._boxerChallenges       = new SortedList<string, BoxerChallenges>(10);
    }


    //----------------------------------------------------------------
    public ChallengeCategory GetContainerForCharacter(Character character) {
        // A boxer at level 3 maps to "CAT_LEVEL_3"; the indexer throws KeyNotFoundException when
        // no category has that id.
        string containerId = string.Format("CAT_LEVEL_{0}", character.level);
        return this._categories[containerId];
    }

    //----------------------------------------------------------------
    public Challenge GetRunningChallenge(Character character) {
        BoxerChallenges data;
        // Unlike HasRunningChallenge, this getter and the two below return null for an unknown
        // boxer instead of creating a record.
        if (!this._boxerChallenges.TryGetValue(character.id, out data)) {
            return null;
        }

        return data.current;
    }

    //----------------------------------------------------------------
    public IDictionary<string, Challenge> GetChallengesDict(Character character) {
        BoxerChallenges data;
        if (!this._boxerChallenges.TryGetValue(character.id, out data)) {
            return null;
        }

        return data.challengeLockup;
    }

    //----------------------------------------------------------------
    public IList<Challenge> GetChallengesArray(Character character) {
        BoxerChallenges data;
        if (!this._boxerChallenges.TryGetValue(character.id, out data)) {
            return null;
        }

        return data.orderdedChallenge;
    }

    //----------------------------------------------------------------
    private BoxerChallenges GetCreateBoxerChallenges(Character boxer) {
        // Returns null for a null boxer; otherwise it returns the existing record, or adds a new
        // empty one and returns that, so every later lookup finds the same instance.
        if (boxer != null) {
            BoxerChallenges data;
            if (!this._boxerChallenges.TryGetValue(boxer.id, out data)) {
                data = new BoxerChallenges(boxer);
                this._boxerChallenges.Add(boxer.id, data);
            }

            return data;
        }

        return null;
    }

    //----------------------------------------------------------------
    public bool HasRunningChallenge(Character character) {
        // Asking creates an empty record for a boxer seen for the first time.
        BoxerChallenges data = GetCreateBoxerChallenges(character);
        if (data != null && data.current != null) {
            return true;
        }

        return false;
    }

    //----------------------------------------------------------------
    public int GetNumRunningChallenge(Character character) {
        // A boxer holds at most one current challenge, so the count is 0 or 1; as a side effect, a
        // record is created if one is missing.
        BoxerChallenges data = GetCreateBoxerChallenges(character);
        if (data != null && data.current == null) {
            return 0;
        }
        return 1;
    }

    //----------------------------------------------------------------
    public Challenge CurrentChallenge {
        get {
            // A current challenge is only reported while a match is in progress or after its last
            // match; between matches this returns null even though the record still holds it.
            BoxerChallenges data = GetCreateBoxerChallenges(CharacterManager.CurrentCharacter());
            if (data.current != null) {
                if (data.current.in_progress || data.current.WasLastMatch()) {
                    return data.current;
                }
            }

            return null;
        }
    }

    //----------------------------------------------------------------
    public void RemoveBoxerChallenges(Character character) {
        // Removing an unknown id does nothing, because SortedList.Remove just returns false.
        this._boxerChallenges.Remove(character.id);
    }

    //----------------------------------------------------------------
    public void ResetBoxerChallenges(Character character) {
        BoxerChallenges data = GetCreateBoxerChallenges(character);
        // Creates the record if needed, then resets it.
        data.Reset();
    }

    //----------------------------------------------------------------
    public ChallengeCommand Syncronize() {
        // The command is returned unsent, so the caller must send it; the reply is a list with one
        // entry per boxer, each merged into that boxer's record.
        ChallengeCommand cmd = new ChallengeCommand(HttpVerb.Get, "/challenges/matches/running");
        cmd.OnComplete += delegate(AsyncCommand obj) {
            this.ProcessRunningChallenges(obj.GetJsonList());
        };

        return cmd;
    }

    //----------------------------------------------------------------
    public AsyncCommand LoadMatches(Character boxer, ChallengeCategory container = null) {
        if (container == null) {
            // Falls back to the category that matches the boxer's current level.
            container = this.GetContainerForCharacter(boxer);
        }

        // The reply is handled by HandleMatchesLoaded, which adds every listed challenge to the
        // boxer named by boxer_id in the response.
        ChallengeCommand cmd = new ChallengeCommand(HttpVerb.Get, "/challenges/matches/new");
        cmd.SetArg("container_id",      container.id);
        cmd.SetArg("character_id",      boxer.id);
        cmd.Send();
        cmd.OnComplete += HandleMatchesLoaded;

        return cmd;
    }

    //----------------------------------------------------------------
    public HttpCommand StartChallenge(Challenge challenge) {
        ChallengeStart cmd = new ChallengeStart(challenge);
        // The price comes from GameActivities.LastPrice, the most recently quoted price, so the
        // caller must have quoted the start cost just before this call.
        cmd.SetArg("cost.coins",        GameActivities.LastPrice.coins);
        cmd.SetArg("cost.gems",         GameActivities.LastPrice.gems);
        cmd.SetArg("energy",            challenge.EnergyCost);
        cmd.Send();

        // On success the challenge carried by the command becomes the current one; on failure only
        // OnChallengeStartFailure is raised and no state changes.
        cmd.OnComplete                  += this.HandleChallengeStarted;
        cmd.OnFailure                   += this.HandleChallengeStartFailure;

        return cmd;
    }

    //----------------------------------------------------------------
    public void StartTutorialChallenge() {
        Character character = CharacterManager.CurrentCharacter();

        // An existing running challenge is resumed in tutorial mode instead of asking the server
        // for a new tutorial challenge.
        Challenge challenge = this.GetRunningChallenge(character);
        if (challenge == null) {
            ChallengeCommand cmd = new ChallengeCommand(HttpVerb.Post, "/challenges/arena/tutorial");
            cmd.SetArg("character_id",  character.id);
            cmd.SetArg("challenge_id",  "TUTORIAL_CHALLENGE");
            cmd.Send();
            cmd.OnComplete              += this.HandleTutorialChallengeStarted;

        } else {
            this.StartResumeMatch(challenge, true);
        }
    }

    //----------------------------------------------------------------
    public void StartMatch(Challenge challenge, bool tutorialMode) {
        // Asks the server for the next match; a missing match_seed in the reply becomes 0, and the
        // seed is stored on the challenge before the match is started.
        ChallengeFightMatch cmd = new ChallengeFightMatch(challenge.ChallengeId, challenge.CurrentCharacter.id, challenge.NextMatch);
        cmd.OnComplete += (AsyncCommand command) => {
            JsonObject json = command.GetJsonObject();
            challenge.MatchSeed = json.ParseLong("match_seed", 0L);

            this.StartResumeMatch(challenge, tutorialMode);
        };
        cmd.Send();
    }

    //----------------------------------------------------------------
    //  StartResumeMatch
    //  
    //  Starts a match or resumes a previous lost match
    //----------------------------------------------------------------
    public void StartResumeMatch(Challenge challenge, bool tutorialMode) {
        // Results already held for the next match mean it was fought before, so that battle is
        // replayed instead of a new one being set up.
        if (challenge.HasResultsForFight(challenge.NextMatch)) {
            challenge.ReplayBattle(challenge.NextMatch, tutorialMode);

        } else {
            // if this is a new match, run it in training mode
            challenge.MakeCurrentBattle(0, tutorialMode, false);
        }

        // Raised in both branches; ChallengeMatchListController uses it to hand the challenge to
        // its match loader.
        if (this.OnMatchStarted != null) {
            this.OnMatchStarted(challenge);
        }
    }

    //----------------------------------------------------------------
    public void CompleteMatch(Challenge currentChallenge) {
        TutorialStatus tutorial = Singleton<PlayerData>.Instance.Tutorial;

        // Clearing in_progress before sending means a second call for the same match sends nothing
        // more.
        if (currentChallenge.in_progress) {
            currentChallenge.in_progress = false;

            Dictionary<string, object> json =  currentChallenge.CurrentResults.ToJSON();
            // The results dictionary is serialized to a string and sent as a single match_results
            // argument, tagged with the match just fought (CurrentMatch).
            string match_results = op.Serialize(json);

            ChallengeBattleCompleted cmd = new ChallengeBattleCompleted(currentChallenge.ChallengeId, currentChallenge.CurrentCharacter.id);
            cmd.SetArg("match_results",     match_results);
            cmd.SetArg("match_id",          currentChallenge.CurrentMatch);
            cmd.OnComplete += this.HandleMatchCompletedSuccess;
            cmd.Send();
        }
        // Set whether or not a result was sent.
        tutorial.CombatTutorialCompleted = true;
    }

    //----------------------------------------------------------------
    public void CompleteChallenge(Challenge challenge) {
        // Clearing is_active first means the completion is reported only once per challenge.
        if (challenge.is_active) {
            challenge.is_active = false;

            ChallengeCommand cmd = new ChallengeCompleted(challenge.ChallengeId, challenge.CurrentCharacter.id);
            cmd.OnComplete += this.HandleChallengeCompleted;
            cmd.Send();
        }

        if (Singleton<PlayerData>.Instance.Tutorial.secondTutorial.IsRunning) {
            Singleton<PlayerData>.Instance.Tutorial.CombatTutorialCompleted = true;
        }
    }

    //----------------------------------------------------------------
    //  ChangeChallengeOpponent
    //  
    //  changes the opponent
    //----------------------------------------------------------------
    public void ChangeChallengeOpponent(Challenge challenge) {
        // Re-rolls the opponent of the next match at the last quoted price.
        ChallengeCommand cmd = new ChallengeCommand(HttpVerb.Post, "/challenges/arena/change_match");
        cmd.SetArg("challenge_id",      challenge.ChallengeId);
        cmd.SetArg("character_id",      challenge.CurrentCharacter.id);
        cmd.SetArg("match_id",          challenge.NextMatch);
        cmd.SetArg("cost.coins",        GameActivities.LastPrice.coins);
        cmd.SetArg("cost.gems",         GameActivities.LastPrice.gems);
        cmd.OnComplete += delegate(AsyncCommand obj) {
            JsonObject json = cmd.GetJsonObject();

            // The reply's data string replaces the match at NextMatch; the returned balance is
            // then applied as the opponent-change cost.
            challenge.UpdateMatch(challenge.NextMatch, json.ParseString("data", null));
            ServerBalance serverbalance = ServerBalance.ParseFromJSON(json);
            GameActivities.ApplyPriceCost("Challenge", "ChangeOpponent", serverbalance);

            if (this.OnOpponentChanged != null)
                this.OnOpponentChanged(challenge);
        };
        cmd.Send();
    }

    //----------------------------------------------------------------
    public void QuickUnlock(Challenge challenge, int percent, DateTime unlockTime) {
        ChallengeQuickUnlock cmd = new ChallengeQuickUnlock(challenge);
        cmd.SetArg("cost.coins",            GameActivities.LastPrice.coins);
        cmd.SetArg("cost.gems",             GameActivities.LastPrice.gems);
        cmd.SetArg("percent",               percent);
        // The unlock time is sent as a timestamp; on success HandleQuickUnlockSuccess unlocks the
        // challenge carried by this command.
        cmd.SetArg("unlock_time",           DateTimeUtils.ToTimeStamp(unlockTime));

        cmd.OnComplete                      += this.HandleQuickUnlockSuccess;
        cmd.Send();
    }

    //----------------------------------------------------------------
    private void ProcessRunningChallenges(IList<object> challengeData) {
        // A null list is ignored; each entry names its boxer by boxer_id and is parsed into that
        // boxer's record.
        if (challengeData != null) {
            CharacterManager characters = CharacterManager.Instance;

            foreach (object item in challengeData) {
                JsonObject jsonObj = item as JsonObject;

                string charid = jsonObj.ParseID("boxer_id");
                Character character = characters.GetCharacterById(charid);

                BoxerChallenges data = this.GetCreateBoxerChallenges(character);
                data.ParseFromJSON(jsonObj);
            }
        }
    }

    //----------------------------------------------------------------
    private void HandleMatchesLoaded(AsyncCommand cmd) {
        // The boxer comes from the response, not from the request, so the challenges go to
        // whichever boxer the server names.
        JsonObject json     = cmd.GetJsonObject();

        string charid       = json.ParseID("boxer_id");
        Character character = CharacterManager.Instance.GetCharacterById(charid);

        BoxerChallenges data  = GetCreateBoxerChallenges(character);
        IList<object> list  = json.GetList("challenges");

        // Each entry becomes a new Challenge owned by that boxer; OnChallengesLoaded fires once,
        // after the whole list has been added.
        foreach (object listItem in list) {
            Challenge challenge = new Challenge(character);
            challenge.ParseFromJSON(listItem);
            data.AddChallenge(challenge);
        }

        if (this.OnChallengesLoaded != null)
            this.OnChallengesLoaded();
    }

    //----------------------------------------------------------------
    void HandleTutorialChallengeStarted(AsyncCommand cmd) {
        Character character = CharacterManager.CurrentCharacter();
        BoxerChallenges data = GetCreateBoxerChallenges(character);

        Challenge tutorialChallenge = new Challenge(character);
        tutorialChallenge.ParseFromJSON(cmd.Result);

        // The tutorial challenge becomes the current one and is unlocked before its first match
        // starts in tutorial mode.
        data.current = tutorialChallenge;
        data.current.Unlock();
        this.StartResumeMatch(tutorialChallenge, true);
    }

    //----------------------------------------------------------------
    private void HandleMatchCompletedSuccess(AsyncCommand cmd) {
        MatchCompletedResult result = new MatchCompletedResult();
        result.ParseFromJSON(cmd.Result);

        // The results stored on the running challenge are counted into the career and player stats
        // before BattleCompleted applies the server result.
        Challenge currentChallenge = this.GetRunningChallenge(CharacterManager.CurrentCharacter());
        currentChallenge.CurrentCharacter.career.UpdateMatchStats(currentChallenge.CurrentResults);
        Singleton<PlayerData>.Instance.Stats.UpdateMatchStats(currentChallenge);

        // The winner is read before BattleCompleted runs; a loss only adds the too-many-losses
        // event when ShouldHintBuyItem accepts the total loss count, which the stats update above
        // has already included.
        bool matchWon = currentChallenge.CurrentResults.winner == MatchWinner.Player;
        currentChallenge.BattleCompleted(result);

        Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.CHALLENGE_MATCH_COMPLETED);
        if (matchWon) {
            Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.CHALLENGE_MATCH_WON);
        }
        else if (GameEvents.ShouldHintBuyItem(Singleton<PlayerData>.Instance.Stats[GameStats.Field.totalLosses])) {
            GameManager.Instance.Events.AddCharacterEvent(GameEvents.BoxerEvent.TOO_MANY_LOSES, currentChallenge.CurrentCharacter);
        }
        if (this.OnMatchCompleted != null) {
            this.OnMatchCompleted(currentChallenge);
        }
    }

    //----------------------------------------------------------------
    private void HandleChallengeCompleted(AsyncCommand cmd) {
        // The balance and the completion status are both parsed from the same reply; everything
        // below acts on the current character's current challenge.
        ChallengeCompletedStatus status     = new ChallengeCompletedStatus();
        JsonObject workspace                = cmd.GetJsonObject();
        ServerBalance balance               = ServerBalance.ParseFromJSON(workspace);

        status.ParseFromJSON(workspace);

        BoxerChallenges data        = GetCreateBoxerChallenges(CharacterManager.CurrentCharacter());

        if (status.earnBelts != null && status.earnBelts.Length > 0) {
            // Each earned belt is granted to the boxer, counted in stats, published, and queued as
            // a boxer event.
            foreach (string beltId in status.earnBelts) {
                ChallengeBelt belt  = GameDatabase.Instance.GetBeltById(beltId);
                data.current.CurrentCharacter.EarnBelt(belt);
                Singleton<PlayerData>.Instance.Stats.IncrementBelts(data.current.CurrentCharacter, belt.id);
                Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.BELT_ACHIEVED);
                GameManager.Instance.Events.AddCharacterEvent(GameEvents.BoxerEvent.BELT_EARNED, data.current.CurrentCharacter);
            }
        }

        // The returned flag says whether the XP raised the boxer's level; it decides at the end
        // whether the whole record is reset.
        bool boxerLevelUp = GameActivities.ApplyBattleXp(data.current.CurrentCharacter, status.earnedXp);

        // Challenge gains are applied only when the challenge was won.
        if (data.current.is_won) {
            ChallengePrize prize = data.current.Reward;
            GameActivities.ApplyChallengeGains(data.current, balance);
        }

        UserScores scores = Singleton<PlayerData>.Instance.Scores;
        foreach (KeyValuePair<string, object> pair in status.scores) {
            // Score values are converted to int before being stored.
            scores.SetScore(pair.Key, Convert.ToInt32(pair.Value));
        }

        Singleton<TournamentManager>.Instance.OnChallengeCompleted(data.current);

        if (status.injury != null) {
            // An injury object in the reply sets the boxer's injury from its severity, end and
            // start fields.
            data.current.CurrentCharacter.SetInjury(status.injury.ParseString("severity", null), status.injury.ParseTime("end"), status.injury.ParseTime("start"));
        }

        Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.CHALLENGE_COMPLETED, data.current.ChallengeId);

        // Subscribers are notified before ChallengeCompleted(status) is applied to the challenge.
        if (this.OnChallengeCompleted != null)
            this.OnChallengeCompleted(data.current);

        data.current.ChallengeCompleted(status);

        if (data.current.CurrentCharacter.Injured) {
            GameManager.Instance.Events.AddCharacterEvent(GameEvents.BoxerEvent.INJURED, data.current.CurrentCharacter);
            Analytics.SendDesignEvent(Analytics.EventArea.GP, "BOXER_INJURIES", new object[]{"Injured", data.current.CurrentCharacter.Weight, data.current.CurrentCharacter.InjurySeverity});
        }

        // After a level-up, or while the main tutorial runs, the boxer's whole record is reset;
        // otherwise only the current challenge is cleared.
        if (boxerLevelUp || SingletonMonobehavior<Tutorial>.Instance.MainTutorial.IsRunning) {
            data.Reset();
        } else {
            data.current = null;
        }
    }

    //----------------------------------------------------------------
    private void HandleQuickUnlockSuccess(AsyncCommand cmd) {
        // The command is cast back to its own type to reach the challenge it was created for.
        ChallengeQuickUnlock quickUnlockCommand = cmd as ChallengeQuickUnlock;

        Challenge challenge = quickUnlockCommand.descriptor;
        challenge.Unlock();

        ServerBalance balance = ServerBalance.ParseFromJSON(cmd.GetJsonObject());
        // The cost is booked under the tournament's current tier.
        GameActivities.ApplyPriceCost("QuickSkip", Singleton<TournamentManager>.Instance.currentTier, balance);

        if (this.OnQuickUnlock != null) {
            this.OnQuickUnlock(challenge);
        }
    }

    //----------------------------------------------------------------
    private void HandleChallengeStarted(AsyncCommand cmd) {
        ChallengeStart challengeCommand = cmd as ChallengeStart;

        Character character = CharacterManager.CurrentCharacter();
        BoxerChallenges data = GetCreateBoxerChallenges(character);

        string tier = Singleton<TournamentManager>.Instance.currentTier;

        // The challenge the command was created with becomes current, and the reply's
        // challenge_status object updates it before the energy and price costs are applied.
        data.current = challengeCommand.descriptor;
        JsonObject workspace = cmd.GetJsonObject();
        ServerBalance balance = ServerBalance.ParseFromJSON(workspace);

        data.current.ChallengeStarted(workspace.GetObject("challenge_status"));
        GameActivities.ApplyEnergyCost(data.current.EnergyCost, character, "Challenge", tier);
        GameActivities.ApplyPriceCost("Challenge", tier, balance);

        if (this.OnChallengeStarted != null)
            this.OnChallengeStarted(data.current);
    }

    //----------------------------------------------------------------
    private void HandleChallengeStartFailure(AsyncCommand cmd) {
        // Reports the challenge that failed to start; no manager state is changed.
        ChallengeStart challengeCommand = cmd as ChallengeStart;

        if (this.OnChallengeStartFailure != null)
            this.OnChallengeStartFailure(challengeCommand.descriptor);
    }
}
