/*
 * Tracks each mission from the game database through the RUNNING, COMPLETED and REDEEMED states.
 * Initialize creates one Mission per database entry and an empty running list for each kind that
 * appears. ParseFromJSON then applies the saved statuses, counts the redeemed missions, checks the
 * remaining ones against player stats, and puts the missions that are still unfinished into the
 * per-kind running lists. Game events arriving through OnPublisherEvent scan only the running list
 * of the matching kind, complete the missions that reached their target, and remove them from that
 * list. RedeemMissionReward posts a completed mission to the server and marks it REDEEMED only in
 * the request's completion handler.
 */
using System;
using System.Collections.Generic;
using BC_Json;

public class MissionManager : Singleton<MissionManager>, EventPublisher.Listener
{
	/// <summary>
	/// Keyed by the description id, so Initialize throws if the database holds two missions with
	/// the same id.
	/// </summary>
	private Dictionary<string, Mission> missions;
	/// <summary>
	/// Holds only missions still RUNNING after loading; the completion loops remove entries from
	/// these shared lists in place.
	/// </summary>
	private Dictionary<MissionDesc.Kind, List<Mission>> runningMissionsByKind;

    /// <summary>
    /// Redeemed total, added to on load and on each confirmed redeem; only ResetState and
    /// construction zero it.
    /// </summary>
    private int missionRedeemedCount;

	/// <summary>
	/// Collections stay null until Initialize; every method that reads them needs Initialize to
	/// have run first.
	/// </summary>
	public MissionManager ()
	{
		missions = null;
        runningMissionsByKind = null;
        missionRedeemedCount = 0;

		// Register to some events
        EventPublisher.Register(this, 
            GameEvent.CHARACTER_BOUGTH, 
            GameEvent.CHARACTER_SOLD,
            GameEvent.CHALLENGE_MATCH_COMPLETED,
            GameEvent.ITEM_BOUGHT,
            GameEvent.TRAINING_CONSUMED,
            GameEvent.MINIGAME_COMPLETED,
            GameEvent.BETTING_WON,
            GameEvent.BELT_ACHIEVED);
	}
	
	public void Initialize() 
	{
		// Both dictionaries are sized to the mission count, which is an upper bound on the number
		// of distinct kinds.
		missions = new Dictionary<string, Mission>(GameDatabase.Instance.Missions.Count);
        runningMissionsByKind = new Dictionary<MissionDesc.Kind, List<Mission>>(GameDatabase.Instance.Missions.Count);

        List<MissionDesc> db = GameDatabase.Instance.Missions;
        for (int i=0; i<db.Count; i++)
		{
            MissionDesc md = db[i];
			// Create the mission
            missions.Add(md.id, new Mission(md, i));
            
            // Only kinds that some mission uses get a key, which is why every later lookup checks
            // ContainsKey first.
            if (!runningMissionsByKind.ContainsKey(md.kind))
                runningMissionsByKind.Add(md.kind, new List<Mission>(5));
		}
	}

	/// <summary>
	/// Every mission goes back to RUNNING, but the running lists stay empty until ParseFromJSON
	/// refills them, so no event can complete a mission in between.
	/// </summary>
	public void ResetState()
	{
		foreach(Mission m in missions.Values)
		{
            m.status = MissionStatus.RUNNING;
		}	
        foreach (List<Mission> l in runningMissionsByKind.Values)
        {
            l.Clear();
        }
        missionRedeemedCount = 0;
	}
	
	/// <summary>
	/// Gets the number of missions pending to be consumed. 
	/// </summary>
	/// <returns>The number of mission pending to redeem.</returns>
	public int GetNumMissionToRedeem()
	{
		int count = 0;
		
		// Returns 0 before Initialize, because missions is still null.
		if (missions != null)
		{
			foreach(Mission m in missions.Values)
				if (m.status == MissionStatus.COMPLETED) count++;
		}
		
		return count;	
	}
	
	public int GetCompletedMissionCount()
	{
		int count = 0;
		
		if (missions != null)
		{
			// Counts both COMPLETED and REDEEMED missions. For example, with 2 completed and 3
			// redeemed this returns 5, while GetNumMissionToRedeem returns 2.
			foreach(Mission m in missions.Values)
				if (m.status != MissionStatus.RUNNING) count++;
		}
		
		return count;	
	}

    public int TotalMissions
    {
        // Unlike the counters above, this has no null check, so it needs Initialize to have run.
        get { return missions.Count; }
    }

    public int RedeemedMissionCount
    {
        get { return missionRedeemedCount; }
    }

	public Dictionary<string,Mission> Missions
	{
		get { return missions; }
	}
	
	public void ParseFromJSON(object data)
	{
		Dictionary<string,object> json = data as Dictionary<string, object>;
		// The JSON maps a mission id to a flag. Ids missing from it keep their current status, and
		// non-dictionary data skips straight to the sync pass.
		if (json != null)
		{
			// Reset missions
			foreach(KeyValuePair<string,object> kvp in json)
			{
				// For example, {"a":1,"b":0} makes a REDEEMED and b COMPLETED; a value that fails
				// to parse becomes 0 and so gives COMPLETED.
				int completed = utils.ParseInt(kvp.Value, 0);
				// The indexer throws KeyNotFoundException for an id that is not in the database.
				Mission m = missions[kvp.Key];
				m.status = completed != 0 ? MissionStatus.REDEEMED : MissionStatus.COMPLETED;	
			}
		}
		
		GameStats gStats = PlayerData.Instance.Stats;
        // Missions are appended to the running lists without clearing them first, which relies on
        // ResetState or a fresh Initialize having left them empty.
        foreach (Mission m in missions.Values)
        {
            if (m.status == MissionStatus.REDEEMED)
            {
                missionRedeemedCount++;
            }
            else if (m.status == MissionStatus.RUNNING)
            {
                // Mark the mission as completed if the conditions previously were completed
                SyncMissionStatus(m, gStats);
                // Only missions the sync left unfinished are listed, so event handlers never
                // rescan missions that are already complete.
                if (m.status == MissionStatus.RUNNING)
                {
                    runningMissionsByKind[m.desc.kind].Add(m);
                }                    
            }
        }
    }
    
    /// <summary>
    /// Compares a stat chosen by the mission kind against numSteps. For example, WIN_BETTING with
    /// numSteps 10 and totalBettingWins 12 completes. Unlisted kinds stay as they are. Unlike
    /// CompleteMission, this does not check the current status, sends no analytics event or
    /// notification, and leaves list membership to the caller.
    /// </summary>
    public void SyncMissionStatus(Mission mission, GameStats stats)
    {
        bool complete = false;
        int targetValue = mission.desc.numSteps;
        switch (mission.desc.kind)
        {
            case MissionDesc.Kind.BELT_WON:
                // Belt missions pass both params to getTotalBelt; CheckBeltMission also matches
                // param2 against the current weight category.
                complete = stats.getTotalBelt(mission.desc.param1, mission.desc.param2) >= targetValue;
                break;
            case MissionDesc.Kind.MATCH_CAREER:
                complete = stats[GameStats.Field.totalArenaWins] >= targetValue;                
                break;
            case MissionDesc.Kind.WIN_BETTING:
                complete = stats[GameStats.Field.totalBettingWins] >= targetValue;
                break;
            case MissionDesc.Kind.SELL_BOXER:
                complete = stats[GameStats.Field.totalMarketSold] >= targetValue;
                break;
            case MissionDesc.Kind.BUY_ITEM_CAT:
                // For item and training kinds, param1 is used directly as the stat key.
                complete = stats[mission.desc.param1] >= targetValue;
                break;
            case MissionDesc.Kind.DO_TRAINING:
                complete = stats[mission.desc.param1] >= targetValue;
                break;
            case MissionDesc.Kind.BUY_BOXER_CAT:
                complete = stats.GetBoughtBoxers(mission.desc.param1) >= targetValue;
                break;
            default:
                break;
        }
        
        if (complete)
        {
            mission.status = MissionStatus.COMPLETED;
            SocialServices.ReportAchievement("GLA_" + mission.desc.id);
        }
    }

	/// <summary>
	/// Missions that are not COMPLETED are ignored. Because the status changes only when the
	/// request completes, a second call before that sends another request.
	/// </summary>
	public void RedeemMissionReward(Mission rm)
	{
		if (rm.status == MissionStatus.COMPLETED)
		{
			ChallengeCommand cmd = new ChallengeCommand(HttpVerb.Post, "/me/missions");
			
			cmd.SetArg("mission", rm.desc.id);
			
			// Add the event handler
			cmd.OnComplete += delegate (AsyncCommand o) {
                rm.status = MissionStatus.REDEEMED;
                // By this point the mission is normally absent from the list, because it left on
                // completion; List.Remove then just returns false.
                runningMissionsByKind[rm.desc.kind].Remove(rm);
			    EventPublisher.Instance.notifyEvent(GameEvent.MISSION_REWARD, rm);
				// Track it
				Analytics.SendDesignEvent(Analytics.EventArea.GP, VirtualCurrency.ConvertToCoins(rm.desc.reward.gems), "GYM_MISSIONS", "Redeem", rm.desc.id);
				// The pre-increment fires the first-time event exactly when the total reaches 2,
				// counting redeems loaded from the save. If the save already had 2 or more, the
				// event never fires.
				if (++missionRedeemedCount == 2)
				{
					Analytics.SendFTE("GymMissionRedeem");	
				}
			};
			
			// Send it
			cmd.Send();
		}
	}
	
	/// <summary>
	/// Marks the mission as completed and notifies listeners. 
	/// </summary>
	/// <param name="rm">Rm.</param>
	private void CompleteMission(Mission rm)
	{
		// The RUNNING guard makes repeat calls no-ops, so the analytics event, the achievement and
		// MISSION_COMPLETED go out once per mission. The event carries the description, whereas
		// MISSION_REWARD carries the Mission itself.
		if (rm.status == MissionStatus.RUNNING)
		{
			rm.status = MissionStatus.COMPLETED;
			Analytics.SendDesignEvent(Analytics.EventArea.GP, "GYM_MISSIONS", "Completed", rm.desc.id);
            SocialServices.ReportAchievement("GLA_" + rm.desc.id);
			EventPublisher.Instance.notifyEvent(GameEvent.MISSION_COMPLETED, rm.desc);
		}
	}

    /// <summary>
    /// Each case reads the stat at the moment the event arrives, so a completion counts only if the
    /// stat was already updated when the event was published.
    /// </summary>
    public void OnPublisherEvent(GameEvent eventID, params object[] param)
    {
        switch (eventID)
        {
            case GameEvent.CHARACTER_SOLD:
                CompleteSimpleMission(MissionDesc.Kind.SELL_BOXER, 
                    PlayerData.Instance.Stats[GameStats.Field.totalMarketSold]);
                break;
            case GameEvent.BETTING_WON:
                CompleteSimpleMission(MissionDesc.Kind.WIN_BETTING, 
                    PlayerData.Instance.Stats[GameStats.Field.totalBettingWins]);
                break;
            case GameEvent.TRAINING_CONSUMED:
            case GameEvent.MINIGAME_COMPLETED:
                // Training and minigame events carry a stat key, which serves both as the param1
                // filter and as the stat to compare.
                string statKey = param[0] as string;
                CompleteMission(MissionDesc.Kind.DO_TRAINING, statKey, 
                    PlayerData.Instance.Stats[statKey]);
                break;
            case GameEvent.CHALLENGE_MATCH_COMPLETED:
                CompleteSimpleMission(MissionDesc.Kind.MATCH_CAREER, 
                    PlayerData.Instance.Stats[GameStats.Field.totalArenaWins]);
                break;
            case GameEvent.ITEM_BOUGHT:
                // The product's Category is both the mission filter and the stat key.
                ShopProductProxy shopProduct = param[0] as ShopProductProxy;
                CompleteMission(MissionDesc.Kind.BUY_ITEM_CAT, shopProduct.Category, 
                    PlayerData.Instance.Stats[shopProduct.Category]);
                break;
            case GameEvent.CHARACTER_BOUGTH:
                // Only this case checks the shape of param; the other cases index param[0]
                // directly.
                if (param != null && param.Length == 1)
                {
                    Character c = param[0] as Character;
                    if (c != null)
                    {
                        CompleteMission(MissionDesc.Kind.BUY_BOXER_CAT, c.Weight, 
                            PlayerData.Instance.Stats.GetBoughtBoxers(c.Weight));                                
                    }
                }
                break;
            case GameEvent.BELT_ACHIEVED:
                // The belt event carries no category, so the current one comes from
                // CharacterManager.
                CheckBeltMission(MissionDesc.Kind.BELT_WON, CharacterManager.CurrentCategory());
                break;
            default:
                break;
        }
    }

    private void CheckBeltMission(MissionDesc.Kind kind, string weightCategory)
    {
        if (runningMissionsByKind.ContainsKey(kind) && runningMissionsByKind[kind].Count > 0)
        {
            GameStats gStats = PlayerData.Instance.Stats;
            List<Mission> runningMissions = runningMissionsByKind[kind];

            // The loop walks backwards so that RemoveAt(i) only shifts entries that have already
            // been visited. There is no break, so every matching mission that reaches its target
            // completes.
            for (int i = runningMissions.Count - 1; i >= 0; i--)
            {
                Mission m = runningMissions[i];
                if (m.desc.param2 == weightCategory)
                {
                    bool completed = gStats.getTotalBelt(m.desc.param1, m.desc.param2) >= m.desc.numSteps;
                    if (completed)
                    {
                        CompleteMission(m);
                        runningMissions.RemoveAt(i);
                    }
                }
            }
        }
    }

    /// <summary>
    /// One shared value is tested against every running mission of the kind. For example, value 10
    /// with missions of 5, 10 and 20 steps completes the first two.
    /// </summary>
    private void CompleteSimpleMission(MissionDesc.Kind kind, int value)
    {
        if (runningMissionsByKind.ContainsKey(kind) && runningMissionsByKind[kind].Count > 0)
        {
            List<Mission> runningMissions = runningMissionsByKind[kind];

            for (int i = runningMissions.Count - 1; i >= 0; i--)
            {
                Mission m = runningMissions[i];
                if (value >= m.desc.numSteps)
                {
                    CompleteMission(m);
                    runningMissions.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Only missions whose param1 equals param are considered, and the break stops after the first
    /// completion. Of two qualifying missions, only the later one in the list completes on this
    /// event. The value &gt; 0 test means a stat of 0 never completes a mission, even when numSteps
    /// is 0.
    /// </summary>
    private void CompleteMission(MissionDesc.Kind kind, string param, int value)
    {
        if (runningMissionsByKind.ContainsKey(kind) && runningMissionsByKind[kind].Count > 0)
        {
            List<Mission> runningMissions = runningMissionsByKind[kind];

            for(int i = runningMissions.Count-1; i >= 0; i--)
            {
                Mission m = runningMissions[i];
                if (m.desc.param1 == param)
                {
                    if (value > 0 && value >= m.desc.numSteps)
                    {
                        CompleteMission(m);
                        runningMissions.RemoveAt(i);
                        break;
                    }
                }
            }
        }
    }
}
