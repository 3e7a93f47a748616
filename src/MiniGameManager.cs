/*
 * Holds each character's minigame status, keyed by character id, along with the active minigame
 * configuration. Synchronize hands back a fetch command, and its completion replaces the whole
 * status map. Starting or quick-skipping sends a server command, and costs and balance are applied
 * only in the completion handler. Counting a play creates status data on first use and sets a
 * recovery date once the limit is reached. Lookups return null for unknown characters.
 */
using System;
using System.Collections.Generic;
using BC_Json;

public class MiniGameManager : Singleton<MiniGameManager> {
	
	private MinigameConfiguration miniConfig; //current configuration for the active minigame

	private Dictionary<string, MinigameStatusData> miniStatus;

	public MiniGameManager()
	{
		miniConfig = null;
		miniStatus = new Dictionary<string, MinigameStatusData>();
	}

	public void ResetState() {
		miniConfig = null;
		miniStatus.Clear();
	}

	public MinigameConfiguration MiniConfig {
		get
		{
			return miniConfig;
		}
	}

	public MinigameStatusData GetStatusData(string characterId)
	{
		if(miniStatus != null && miniStatus.ContainsKey(characterId))
		{
			return miniStatus[characterId];
		}

		return null;
	}

	public MinigameStatus GetMiniStatus(string characterId, string mini)
	{
		if(miniStatus != null && miniStatus.ContainsKey(characterId))
		{
			return miniStatus[characterId].GetStatus(mini);
		}

		return null;
	}

	public MinigameStatus GetMiniStatus(string mini)
	{
		Character character = CharacterManager.CurrentCharacter();

		if(character != null)
		{
			return GetMiniStatus(character.id, mini);
		}

		return null;
	}

	public void QuickSkipMinigame(Character character, TrainingActivity minigame, int percent, DateTime unlockTime)
	{
		MiniGameUnlock param = new MiniGameUnlock(minigame, character);

		// Costs are read from GameActivities.LastPrice at call time, so that price must already be
		// set for this minigame.
		param.SetArg("cost.coins", GameActivities.LastPrice.coins);
		param.SetArg("cost.gems", GameActivities.LastPrice.gems);
		param.SetArg("percent", percent);
		param.SetArg("unlock_time", DateTimeUtils.ToTimeStamp(unlockTime));
		param.Send();
		
		param.OnComplete += (obj) => {
			ServerBalance balance = ServerBalance.ParseFromJSON(obj.GetJsonObject());
			// The cost category joins weight_category and category. The local unlock happens only
			// after the server replies.
			GameActivities.ApplyPriceCost("QuickSkip", minigame.weight_category + minigame.category, balance);
			UnlockMini(character.id, minigame.id);
		};
	}
	
	public void UnlockMini(string characterId, string mini)
	{
		if(miniStatus != null && miniStatus.ContainsKey(characterId))
		{
			miniStatus[characterId].Unlock(mini);
		}
	}

	public void UpdateMinigameCounter(TrainingActivity mini, string character)
	{
		MinigameStatusData data = null;
	
		if(character == null)
		{
			DbgUtil.Error("CHARACTER IS NULL");
			return;
		}

		// CreateStatusDataForCharacter also inserts the new entry into miniStatus, so later calls
		// find it.
		if(miniStatus.ContainsKey(character) == false)
		{
			//no data for this character: create data
			data = CreateStatusDataForCharacter(character);
		}
		else
		{
			data = miniStatus[character];
		}

		MinigameStatus status = data.GetOrCreate(mini.id);

		status.counter++;
			 
		// For example, with limit_counter 3 the third play sets nextAvailableDate to now plus
		// recovery_time seconds. Each later play moves that date forward again.
		if(status.counter >= mini.miniParams.limit_counter)
		{
			//activity complete: set next available date
			status.nextAvailableDate = DateTimeUtils.AddSeconds(ChallengeClient.Now, mini.miniParams.recovery_time);
		}
	}

	public void SetMinigame(MinigameConfiguration configuration)
	{
		miniConfig = configuration;
	}

	public AsyncCommand Synchronize()
	{
		// The command is returned without Send being called here, and the status map changes only
		// when OnDataReceived runs.
		AsyncCommand getCmd = new GetMiniGameStatus();

		getCmd.OnComplete += OnDataReceived;
		return getCmd;
	}

	public void CancelPandingActivities(Character character)
	{
		if(miniStatus != null && miniStatus.ContainsKey(character.id))
		{
			// Dropping the entry makes lookups return null until a sync or UpdateMinigameCounter
			// recreates it.
			miniStatus.Remove(character.id);
		}
	}

	public void ParseMinigameStatus(object jsonData) {
		List<object> options = jsonData as List<object>;
		
		// A fresh dictionary replaces the old one, so characters missing from the reply lose their
		// status. Two entries with the same character id make Add throw.
		miniStatus = new Dictionary<string, MinigameStatusData>(options.Count);
		foreach (object obj in options) {
			JsonObject json = obj as JsonObject;
			// Non-object and empty entries are skipped.
			if (json != null && json.Count > 0) {
				MinigameStatusData data = json.ParseFromJSON<MinigameStatusData>();

				miniStatus.Add(data.character, data);					
			}
		}
	}

	public void ResetMiniConfiguration()
	{
		miniConfig = null;
	}

	/// <summary> Action called before minigame starts </summary>
	/// <param name="miniInfo">Mini info.</param>
	/// <param name="current">Current.</param>
	public void StartMinigame(TrainingActivity miniInfo, Character current)
	{
		MiniGameStarted cmd = new MiniGameStarted(miniInfo, current);
		
		cmd.SetArg("cost.coins", GameActivities.LastPrice.coins);
		cmd.SetArg("cost.gems", GameActivities.LastPrice.gems);
		cmd.SetArg("cost.energy", miniInfo.GetEnergyCost(current));
		cmd.OnComplete +=  OnMiniStarteCompleted;
		cmd.Send();
		
		Tutorial.Instance.NotifyMenuAction();		
	}

	public Action<TrainingActivity> OnMiniStarted; // Minicallenge started
	public Action<string,string> OnMiniUnlocked; // characterId, miniId

	/// <summary> Called after the server side minigame has started successfully </summary>
	/// <param name="cmd">Cmd.</param>
	private void OnMiniStarteCompleted(AsyncCommand cmd)
	{		
		TrainingActivity miniInfo = (cmd as MiniGameStarted).minigame;
		Character current = CharacterManager.CurrentCharacter();
		// The energy cost is recomputed from whichever character is current when the reply
		// arrives.
		int energy = miniInfo.GetEnergyCost(current);
		ServerBalance balance = ServerBalance.ParseFromJSON(cmd.GetJsonObject());

		GameActivities.ApplyEnergyCost(energy, current, "Training", miniInfo.weight_category + miniInfo.category);
		GameActivities.ApplyPriceCost("Training", miniInfo.weight_category + miniInfo.category, balance);

		if(OnMiniStarted != null) {
			OnMiniStarted(miniInfo);
		}
	}

	private void OnDataReceived(AsyncCommand command)
	{
		List<object> jsonData = command.GetJsonList();
		
		// A null or empty reply leaves the existing status untouched.
		if(jsonData != null && jsonData.Count > 0)
		{
			ParseMinigameStatus(jsonData);
		}
	}

	private MinigameStatusData CreateStatusDataForCharacter(string character)
	{
		MinigameStatusData data = new MinigameStatusData();

		data.character = character;
		data.minis = new Dictionary<string, MinigameStatus>(8);
		miniStatus.Add(character, data);
		return data;
	}
}
