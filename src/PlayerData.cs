/*
 * Holds the player's whole client-side state as a singleton: balance, inventory, profile, stats,
 * scores, feature locks, tutorial progress, trophies, gym slots and power, tier and bought offers.
 * Syncronize builds the server request, whose completion passes the response to
 * UpdateFromServerData; that fills every part and marks the data loaded. A DataObject of local
 * data is shared with TutorialStatus and stored in PlayerPrefs under a key built from the user ID.
 * ResetState empties everything in place, so references other code holds to these parts stay
 * valid.
 */
using BC_Json;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerData : Singleton<PlayerData>
{
	public const int PLAYER_RANGE_SIZE = 5;

	public const int LEVELUP_XP = 1;

	private PlayerBalance _credits;

	private Inventory _inventory;

	private UserProfile _player;

	private GameStats _stats;

	private UserScores _scores;

	private LockedFeatures _features;

	private TutorialStatus _tutorialStatus;

	private Dictionary<string, int> _trophies;

	private int _availableSlots;

	private GymPower _gymPower;

	private string _tier;

	/// <summary>
	/// The same object is handed to TutorialStatus in the constructor. ResetState therefore clears
	/// it in place rather than replacing it.
	/// </summary>
	private DataObject _localData;

	private List<string> _offers;

	private bool _loaded;

	public DataObject LocalData
	{
		get
		{
			return this._localData;
		}
	}

	public PlayerBalance Credits
	{
		get
		{
			return this._credits;
		}
		set
		{
			this._credits = value;
		}
	}

	public Inventory Inventory
	{
		get
		{
			return this._inventory;
		}
	}

	public Dictionary<string, int> Trophies
	{
		get
		{
			return this._trophies;
		}
	}

	public UserScores Scores
	{
		get
		{
			return this._scores;
		}
	}

	public UserProfile Player
	{
		get
		{
			return this._player;
		}
		set
		{
			this._player = value;
		}
	}

	public GameStats Stats
	{
		get
		{
			return this._stats;
		}
	}

	public LockedFeatures Features
	{
		get
		{
			return this._features;
		}
	}

	public TutorialStatus Tutorial
	{
		get
		{
			return this._tutorialStatus;
		}
	}

	public GymPower gymPower
	{
		get
		{
			return this._gymPower;
		}
	}

	public string CurrentTier
	{
		get
		{
			return this._tier;
		}
		set
		{
			this._tier = value;
		}
	}

	/// <summary>
	/// Starts with PlayerBalance(100, 2). ResetState instead sets the balance to (0, 0), so a reset
	/// player does not return to constructor values.
	/// </summary>
	public PlayerData()
	{
		this._localData = new DataObject();
		this._credits = new PlayerBalance(100, 2);
		this._inventory = new Inventory();
		this._player = new UserProfile();
		this._stats = new GameStats();
		this._scores = new UserScores(4);
		this._features = new LockedFeatures();
		this._tutorialStatus = new TutorialStatus(this._localData);
		this._trophies = new Dictionary<string, int>();
		this._gymPower = new GymPower();
		this._offers = new List<string>();
		this._availableSlots = 0;
		this._tier = null;
		this._loaded = false;
	}

	public void ResetState()
	{
		this._localData.Clear();
		this._credits.Initialize(0, 0);
		this._inventory.Clear();
		this._stats.Clear();
		this._scores.Clear();
		this._features.Clear();
		this._tutorialStatus.Reset();
		this._trophies.Clear();
		this._offers.Clear();
		// Sets 1 here, while a server response lacking "gymPower" sets 0.
		this._gymPower.current = 1f;
		this._availableSlots = 0;
		this._tier = null;
		this._loaded = false;
	}

	/// <summary>
	/// Linear search over the list.
	/// </summary>
	public bool HasBougthOffer(string offerId)
	{
		return this._offers.Contains(offerId);
	}

	/// <summary>
	/// Adds without a duplicate check.
	/// </summary>
	public void RegisterBoughtOffer(string offerId)
	{
		this._offers.Add(offerId);
	}

	public int GymSlotCount
	{
		get
		{
			return this._availableSlots;
		}
	}

	public int FirstFreeSlot
	{
		get
		{
			return this._availableSlots;
		}
	}

	public bool IsFirstTournament()
	{
		// True only when the tournament count is exactly 1, not 0 or more than 1.
		return this._stats[GameStats.Field.totalTournaments] == 1;
	}

	public bool IsLoaded
	{
		get
		{
			return this._loaded;
		}
	}

	/// <summary>
	/// Only unlocks, never relocks. A feature opens once arena wins reach its configured threshold,
	/// inclusive.
	/// </summary>
	public void CheckFeatureUnlocked()
	{
		int totalArenaWins = Singleton<PlayerData>.Instance.Stats.GetTotalArenaWins();
		if (totalArenaWins >= Singleton<GameDatabase>.Instance.Configuration.marketUnlockVictories)
		{
			this._features.Unlock(GameFeature.MARKET);
		}
		if (totalArenaWins >= Singleton<GameDatabase>.Instance.Configuration.bettingUnlockVictories)
		{
			this._features.Unlock(GameFeature.BETTING);
		}
	}

	/// <summary>
	/// Attaches the completion handler and returns the command; this method does not run it itself.
	/// </summary>
	public ChallengeCommand Syncronize()
	{
		ChallengeCommand challengeCommand = new ChallengeCommand(HttpVerb.Get, "/me/data");
		challengeCommand.OnComplete += delegate(AsyncCommand obj)
		{
			this.UpdateFromServerData(obj.GetJsonObject());
		};
		return challengeCommand;
	}

	public void UpdateFromServerData(JsonObject jsonData)
	{
		// Each part reads its own section of the response. Stats use GetObject, so a missing
		// "stats" section reaches GameStats.ParseFromJSON as whatever GetObject returns.
		this._inventory.LoadFromJSON(jsonData["inventory"]);
		this._credits.ParseFromJSON(jsonData["balance"]);
		this._scores.ParseFromJSON(jsonData["scores"]);
		this._stats.ParseFromJSON(jsonData.GetObject("stats"));
		this._tutorialStatus.ParseFromJSON(jsonData);
		this._features.ParseFromJSON(jsonData["locks"]);
		this._availableSlots = jsonData.ParseInt("gymSlots", 0);
		this._gymPower.current = jsonData.ParseFloat("gymPower", 0f);
		this._tier = jsonData.ParseString("tier", null);
		// Replaces the offers list with a new one instead of filling the old one.
		this._offers = jsonData.ParseStringList("offers");
		this._loaded = true;
		// Trophies are parsed into the existing dictionary, after _loaded is already set.
		jsonData.ParseDict("trophies", this._trophies);

		Singleton<MissionManager>.Instance.ParseFromJSON(jsonData["missions"]);
	}

	/// <summary>
	/// The first-time event fires when the count equals the configured free slots before the
	/// increment, i.e. on the first purchased slot. The result is then capped at maxSlots: with
	/// maxSlots 3 and 3 slots, the count goes to 4 and back to 3.
	/// </summary>
	public void UnlockSlot(int maxSlots)
	{
		if (this._availableSlots == Singleton<GameDatabase>.Instance.BoxerSlotsConfig.numFreeSlots)
		{
			Analytics.SendFTE("BoxerSlotBuy", false);
		}
		this._availableSlots++;
		if (this._availableSlots > maxSlots)
		{
			this._availableSlots = maxSlots;
		}
	}

	/// <summary>
	/// Overwrites each trophy count from the JSON and keeps trophies the JSON omits. NewTrophy is
	/// set for a key that is new or whose count changed. Each assignment overwrites the previous
	/// one, so after the loop it holds the last such key.
	/// </summary>
	public void UpdateTrophies(JsonObject jsonData)
	{
		foreach (KeyValuePair<string, object> trophy in jsonData)
		{
			int count = utils.ParseInt(trophy.Value, 0);
			int storedCount = 0;
			if (!this._trophies.TryGetValue(trophy.Key, out storedCount))
			{
				GameEventsTrigger.NewTrophy = trophy.Key;
			}
			else if (count != storedCount)
			{
				GameEventsTrigger.NewTrophy = trophy.Key;
			}
			this._trophies[trophy.Key] = count;
		}
	}

	/// <summary>
	/// Local data loads only for a valid player, but the tutorial state is synced in every case.
	/// </summary>
	public void LoadLocalData()
	{
		if (this.Player != null && this.Player.IsValid)
		{
			this._localData.LoadFromPref(this.GetLocalDataKey());
		}
		this._tutorialStatus.SyncState();
	}

	public void SaveLocalData()
	{
		if (this.Player != null && this.Player.IsValid)
		{
			this._localData.SaveToPrefs(this.GetLocalDataKey());
		}
		// Flushes PlayerPrefs even when no player data was written.
		PlayerPrefs.Save();
	}

	/// <summary>
	/// One key per user ID keeps different accounts on the same device from sharing local data.
	/// </summary>
	private string GetLocalDataKey()
	{
		return string.Format("ZALRINEX_{0}_local", this.Player.userID);
	}
}
