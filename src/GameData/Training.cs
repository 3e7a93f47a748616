using System;
using System.Collections.Generic;
using BC_Json;

/// <summary>
/// A training or a minigame a boxer can do. Both take energy (and the price) and give the stat XP
/// in gains; a minigame also has miniParams. quick is the bucks its whole wait costs to skip (a
/// running training, a minigame's rest), scaled as the other quick skips are.
/// </summary>
public class TrainingActivity : CSVImport
{
	public string id;
	public string activity_id;
	public string category;
	public string weight_category;
	public int limit_level;
	public int duration;
	public int energy;
	public VirtualCurrency.Credits price;
	public SortedList<string, int> gains;
	public int quick;
	public MiniGameParameters miniParams;

	public void FromCSV(CSVImporter importer)
	{
		id = importer.GetString(0);
		activity_id = importer.TryGetString("activity_id");
		category = importer.TryGetString("category");
		weight_category = importer.TryGetString("weight_category");
		limit_level = importer.TryGetInt("limit_level");
		duration = importer.TryGetInt("duration");
		energy = importer.TryGetInt("energy");
		price.coins = importer.TryGetInt(VirtualCurrency.COINS);
		price.gems = importer.TryGetInt(VirtualCurrency.GEMS);
		gains = importer.GetSortedList("gains", int.Parse) ?? new SortedList<string, int>();
		quick = importer.TryGetInt("quick");
	}

	public int GetEnergyCost(Character character)
	{
		return energy;
	}

	/// <summary>
	/// A boost is a percentage: 10 XP with a 20 boost gives 12.
	/// </summary>
	public static int GetGainValue(int value, int boost)
	{
		return value * (100 + boost) / 100;
	}
}

/// <summary>
/// The DB_Minigames columns of the same name. Times are in hundredths of a second except
/// recovery_time (seconds); minigameType is the scene to load.
/// </summary>
public class MiniGameParameters : CSVImport
{
	public string minigameType;
	public int thr_perfect;
	public int thr_good;
	public int thr_normal;
	public int thr_bad;
	public int percent_perfect;
	public int percent_good;
	public int perc_normal;
	public int poorMultiplier;
	public int normalMultiplier;
	public int goodMultiplier;
	public int perfectMultiplier;
	public int min_marker_time;
	public int max_marker_time;
	public int min_spawn_time;
	public int max_spawn_time;
	public int limit_counter;
	public int recovery_time;

	public void FromCSV(CSVImporter importer)
	{
		minigameType = importer.GetString("minigameType");
		thr_perfect = importer.GetInt("thr_perfect");
		thr_good = importer.GetInt("thr_good");
		thr_normal = importer.GetInt("thr_normal");
		thr_bad = importer.GetInt("thr_bad");
		percent_perfect = importer.GetInt("percent_perfect");
		percent_good = importer.GetInt("percent_good");
		perc_normal = importer.GetInt("perc_normal");
		poorMultiplier = importer.GetInt("poorMultiplier");
		normalMultiplier = importer.GetInt("normalMultiplier");
		goodMultiplier = importer.GetInt("goodMultiplier");
		perfectMultiplier = importer.GetInt("perfectMultiplier");
		min_marker_time = importer.GetInt("min_marker_time");
		max_marker_time = importer.GetInt("max_marker_time");
		min_spawn_time = importer.GetInt("min_spawn_time");
		max_spawn_time = importer.GetInt("max_spawn_time");
		limit_counter = importer.GetInt("limit_counter");
		recovery_time = importer.GetInt("recovery_time");
	}
}

/// <summary>
/// The training tables: categories, timed trainings and minigames.
/// </summary>
public class TrainingDB
{
	public List<BaseItemWithIcon> categories = new List<BaseItemWithIcon>();
	public List<TrainingActivity> trainings = new List<TrainingActivity>();
	public List<TrainingActivity> minigames = new List<TrainingActivity>();

	public void LoadcCategories(string data)
	{
		categories = new CSVImporter(data, true, true).Parse<BaseItemWithIcon>();
	}

	public void LoadMinigames(string data)
	{
		minigames.Clear();
		CSVImporter importer = new CSVImporter(data, true, true);
		while (importer.MoveNext())
		{
			TrainingActivity mini = new TrainingActivity();
			mini.FromCSV(importer);
			mini.miniParams = new MiniGameParameters();
			mini.miniParams.FromCSV(importer);
			minigames.Add(mini);
		}
	}

	public void LoadTrainings(string data)
	{
		trainings = new CSVImporter(data, true, true).Parse<TrainingActivity>();
	}

	/// <summary>
	/// Looks in the trainings, then the minigames; null when unknown.
	/// </summary>
	public TrainingActivity GetById(string id)
	{
		return trainings.Find(t => t.id == id) ?? minigames.Find(t => t.id == id);
	}

	public List<TrainingActivity> GetActivities(string weight, string category)
	{
		return trainings.FindAll(t => t.weight_category == weight && t.category == category);
	}
}

/// <summary>
/// A training a boxer is doing; Completed once its end time has passed, until it is consumed.
/// </summary>
public class TrainingTask
{
	public TrainingActivity subActivity;
	public Character character;
	public DateTime start;
	public DateTime end;
	public bool Completed;

	public TrainingTask(TrainingActivity activity, Character boxer, DateTime start, DateTime end)
	{
		subActivity = activity;
		character = boxer;
		this.start = start;
		this.end = end;
	}
}

/// <summary>
/// Per-stat percentage boosts bought for one training; the server sends the items bought,
/// {items: [product id]}.
/// </summary>
public class TrainingBoost : JsonParsable
{
	public string trainingId;
	Dictionary<string, int> boosts = new Dictionary<string, int>();

	public TrainingBoost()
	{
	}

	public TrainingBoost(string trainingId)
	{
		this.trainingId = trainingId;
	}

	public void ParseFromJSON(object data)
	{
		JsonObject json = data as JsonObject;
		if (json == null)
			return;
		foreach (string id in json.ParseStringList("items"))
		{
			ShopItem item = Singleton<GameDatabase>.Instance.ShopDB.GetItemById(id);
			if (item != null)
				MergeBoosts(item);
		}
	}

	/// <summary>
	/// Adds the stats the item's actions set; a stat boosted twice keeps the larger percentage.
	/// </summary>
	public void MergeBoosts(ShopItem item)
	{
		foreach (ItemAction action in item.actions)
		{
			for (int i = 0; i < CharacterAttributes.numStats; i++)
			{
				if (action.descriptor.IsStatSet(i))
				{
					string stat = CharacterAttributes.stats[i];
					boosts[stat] = Math.Max(GetBoost(stat), action.updgradeValues[0]);
				}
			}
		}
	}

	public int GetBoost(string stat)
	{
		int boost;
		return boosts.TryGetValue(stat, out boost) ? boost : 0;
	}
}

/// <summary>
/// Keeps every boxer's trainings: starts them, completes them when their time is up (or at once
/// for a price) and turns completed ones into stat XP.
/// </summary>
public class TrainingManager : Singleton<TrainingManager>
{
	List<TrainingTask> tasks = new List<TrainingTask>();

	public void Initialize()
	{
		ResetState();
	}

	public void ResetState()
	{
		foreach (TrainingTask task in tasks)
			task.character.RemoveTraining(task);
		tasks.Clear();
	}

	/// <summary>
	/// Marks finished trainings completed and publishes TRAINING_COMPLETED for each.
	/// </summary>
	public void Update()
	{
		if (tasks.Count == 0)
			return;
		DateTime now = ChallengeClient.Now;
		for (int i = 0; i < tasks.Count; i++)
		{
			TrainingTask task = tasks[i];
			if (!task.Completed && task.end <= now)
			{
				task.Completed = true;
				Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.TRAINING_COMPLETED, task);
			}
		}
	}

	/// <summary>
	/// Replaces every task with the server's list of {id, character, start, end}; entries for an
	/// unknown training or boxer are skipped.
	/// </summary>
	public void SynchronizeTrainingActivities(object data)
	{
		ResetState();
		IList<object> list = data as IList<object>;
		if (list == null)
			return;
		foreach (object item in list)
		{
			JsonObject json = item as JsonObject;
			if (json == null)
				continue;
			TrainingActivity activity = GetSubActivityById(json.ParseString("id"));
			Character character = Singleton<CharacterManager>.Instance.GetCharacterById(json.ParseString("character"));
			if (activity != null && character != null)
				AddTask(new TrainingTask(activity, character, json.ParseTime("start"), json.ParseTime("end")));
		}
	}

	public void CancelPendingActivities(Character character)
	{
		for (int i = tasks.Count - 1; i >= 0; i--)
		{
			if (tasks[i].character == character)
				RemoveTask(tasks[i]);
		}
	}

	public TrainingActivity GetSubActivityById(string id)
	{
		return id == null ? null : Singleton<GameDatabase>.Instance.TrainingActivities.GetById(id);
	}

	/// <summary>
	/// Running and completed trainings not yet consumed.
	/// </summary>
	public int GetNumPendingActivities()
	{
		return tasks.Count;
	}

	public int GetCompletedCount(Predicate<TrainingTask> match)
	{
		return tasks.FindAll(t => t.Completed && match(t)).Count;
	}

	/// <summary>
	/// Starts a training paid with GameActivities.LastPrice and its energy. The server answers
	/// with the balance and "training" {start, end}; without them the training ends after its
	/// duration.
	/// </summary>
	public ActivityCommand StartTraining(TrainingActivity activity, Character character)
	{
		TrainingTask task = new TrainingTask(activity, character, ChallengeClient.Now, ChallengeClient.Now.AddSeconds(activity.duration));
		TrainingStart cmd = new TrainingStart(task);
		cmd.SetArg("cost.coins", GameActivities.LastPrice.coins);
		cmd.SetArg("cost.gems", GameActivities.LastPrice.gems);
		cmd.SetArg("cost.energy", activity.GetEnergyCost(character));
		cmd.OnComplete += OnTrainingStarted;
		cmd.Send();
		return cmd;
	}

	/// <summary>
	/// Finishes a running training now, paid with GameActivities.LastPrice.
	/// </summary>
	public ActivityCommand CompleteNow(TrainingTask task)
	{
		TrainingQuickComplete cmd = new TrainingQuickComplete(task);
		cmd.SetArg("cost.coins", GameActivities.LastPrice.coins);
		cmd.SetArg("cost.gems", GameActivities.LastPrice.gems);
		cmd.OnComplete += OnTrainingQuickCompleted;
		cmd.Send();
		return cmd;
	}

	/// <summary>
	/// Collects a completed training: its gains (with the boost bought for it) go to the boxer.
	/// </summary>
	public ActivityCommand Consume(TrainingTask task)
	{
		TrainingConsume cmd = new TrainingConsume(task);
		cmd.OnComplete += OnTrainingConsumed;
		cmd.Send();
		return cmd;
	}

	void AddTask(TrainingTask task)
	{
		tasks.Add(task);
		task.character.AddTraining(task);
	}

	void RemoveTask(TrainingTask task)
	{
		tasks.Remove(task);
		task.character.RemoveTraining(task);
	}

	void OnTrainingStarted(AsyncCommand cmd)
	{
		TrainingTask task = (cmd as ActivityCommand).task;
		TrainingActivity activity = task.subActivity;
		JsonObject json = cmd.GetJsonObject();
		JsonObject training = json != null ? json.GetObject("training") : null;
		if (training != null && training.ParseTime("end") != DateTime.MinValue)
		{
			task.start = training.ParseTime("start");
			task.end = training.ParseTime("end");
		}
		AddTask(task);
		string itemId = activity.weight_category + activity.category;
		GameActivities.ApplyEnergyCost(activity.GetEnergyCost(task.character), task.character, "Training", itemId);
		GameActivities.ApplyPriceCost("Training", itemId, ServerBalance.ParseFromJSON(json));
	}

	void OnTrainingQuickCompleted(AsyncCommand cmd)
	{
		TrainingTask task = (cmd as ActivityCommand).task;
		GameActivities.ApplyPriceCost("QuickSkip", task.subActivity.weight_category + task.subActivity.category, ServerBalance.ParseFromJSON(cmd.GetJsonObject()));
		task.end = ChallengeClient.Now;
		Update();
	}

	void OnTrainingConsumed(AsyncCommand cmd)
	{
		TrainingTask task = (cmd as ActivityCommand).task;
		Character character = task.character;
		TrainingActivity activity = task.subActivity;
		TrainingBoost boost = character.GetTrainingBoost(activity.id);
		character.ConsumeTrainingBoost(activity.id);
		RemoveTask(task);
		ApplyGains(activity, activity.gains, boost, character);
	}

	/// <summary>
	/// Gives a finished training's or minigame's gains (with the boost, if any) to the boxer and
	/// counts it in the player's stats.
	/// </summary>
	public void ApplyGains(TrainingActivity activity, SortedList<string, int> gains, TrainingBoost boost, Character character)
	{
		SortedList<string, int> realGains;
		GameActivities.ApplyActivityGains(gains, boost, character, out realGains);
		Singleton<PlayerData>.Instance.Stats.IncrementTrainings(activity.category);
		Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.CHARACTER_STATS_CHANGED);
		Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.TRAINING_CONSUMED, activity.category, realGains);
	}
}

/// <summary>
/// What a minigame scene plays: the minigame, the boxer, and the results it writes back.
/// </summary>
public class MinigameConfiguration
{
	public TrainingActivity gameInfo;
	public Character boxer;
	public MiniResults results = new MiniResults();
	public bool skipped;
}

public class MiniResults
{
	public Dictionary<string, int> statsGains = new Dictionary<string, int>();
	public int perfectShots;
	public int goodShots;
	public int poorShots;
	public int hits;
	public int misses;
	public int energyRestored;
	public QTERank performance;
}

/// <summary>
/// Plays of one minigame since it was last available; at the limit it locks until nextAvailableDate.
/// </summary>
public class MinigameStatus
{
	public int counter;
	public DateTime nextAvailableDate;
}

/// <summary>
/// One boxer's minigame status: {character, minis: {id: {counter, nextAvailableDate}}}.
/// </summary>
public class MinigameStatusData : JsonParsable
{
	public string character;
	public Dictionary<string, MinigameStatus> minis = new Dictionary<string, MinigameStatus>();

	public void ParseFromJSON(object data)
	{
		JsonObject json = data as JsonObject;
		character = json.ParseString("character");
		minis.Clear();
		JsonObject list = json.GetObject("minis");
		if (list == null)
			return;
		foreach (KeyValuePair<string, object> pair in list)
		{
			JsonObject item = pair.Value as JsonObject;
			MinigameStatus status = new MinigameStatus();
			if (item != null)
			{
				status.counter = item.ParseInt("counter", 0);
				status.nextAvailableDate = item.ParseTime("nextAvailableDate");
			}
			minis[pair.Key] = status;
		}
	}

	public MinigameStatus GetStatus(string mini)
	{
		MinigameStatus status;
		minis.TryGetValue(mini, out status);
		return status;
	}

	public void Unlock(string mini)
	{
		MinigameStatus status = GetOrCreate(mini);
		status.counter = 0;
		status.nextAvailableDate = DateTime.MinValue;
	}

	public MinigameStatus GetOrCreate(string mini)
	{
		MinigameStatus status = GetStatus(mini);
		if (status == null)
		{
			status = new MinigameStatus();
			minis[mini] = status;
		}
		return status;
	}
}
