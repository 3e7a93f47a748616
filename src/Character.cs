/*
 * Holds one boxer's runtime state on top of AbstractCharacter: identity, energy, training level,
 * career, fight items, training boosts, ongoing trainings and injury. The constructor creates the
 * sub-objects that FromJSON then fills from a server object. Item changes reach the stats through
 * UpdateStats, which rebuilds every stat modifier from the equipped items. A null injury severity
 * means healthy. SetInjury schedules a local notification keyed by the id, Heal cancels it and
 * publishes CHARACTER_HEALED, and UpdateInjured calls Heal once the recovery time has passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BC_Json;
using UnityEngine;

// The whole character: Name, stats and equipments
public class Character : AbstractCharacter
{
	public string id;		// Character ID
	public DateTime created;// Creation time
	
	// Contains a list of all training boost items
	private Dictionary<string, TrainingBoost> _trainingBoost;
	
	// List of all the items to use at fight
	private List<string> _fightItems;
	
	// Energy used for training
	private RestorableEnergy _energy;
	
	// Training level
	protected XpBasedAttribute _trainingLevel;
	
	// Career
	private CharacterCareer _career;

	/// <summary>
	/// Number of fight-item slots. The setter and EarnBelt cap it at 4, but FromJSON and
	/// ResetTournamentStats assign it directly.
	/// </summary>
	private int _itemSlotCapacity;
	
	// Market status
	private bool _onSale;
	
	//List of ongoing trainings
	private List<TrainingTask> _trainings;
	
	/// <summary>
	/// Injury severity. Null means not injured, and Injured tests exactly that.
	/// </summary>
	private string _injury;
	
	/// <summary>
	/// DateTime.MinValue after Heal.
	/// </summary>
	private DateTime _injuryRecovery;
	
	private DateTime _injuryStart;
	
	/// <summary>
	/// Energy, training level and career must exist before FromJSON, which writes into them. The
	/// slot capacity starts at 1.
	/// </summary>
	public Character(XpTable xpTable, int maxEnergy, int restoreRate)
		: base(xpTable)
	{
		_model = null;
		_career = new CharacterCareer();
		_trainingBoost = new Dictionary<string, TrainingBoost>(8);
		_fightItems = new List<string>(1);
		_itemSlotCapacity = 1;

		_energy = new RestorableEnergy("energy", maxEnergy, restoreRate);
		_trainings = new List<TrainingTask>();
		_trainingLevel = new XpBasedAttribute("training_level", xpTable.GetChart("training_level"));
		_onSale = false;
	}
	
	public void FromJSON(JsonObject characterData, XpTable xpTable)
	{
		created = characterData.ParseTime("created");
		
		_name = characterData.ParseString("name");   
		_alias = characterData.ParseString("alias");
		_weight = characterData.ParseString("weight");    
		_nation = characterData.ParseString("nation");
		// The level XP chart is chosen by weight class, so weight must be parsed first.
		_level.SetXpTable(xpTable.GetChart(_weight));
		
		_gym = characterData.ParseString("user");    
		_gymName = characterData.ParseString("user_name");
		_itemSlotCapacity = characterData.ParseInt("max_items_slot");
		_onSale = characterData.ParseBool("on_sale", false);
		
		_energy.FromJSON(characterData);
		_level.SetCurrentXp(characterData.ParseInt("level.xp"));
		_trainingLevel.SetCurrentXp(characterData.ParseInt("training.xp"));
		_model = characterData.ParseString("model");
		// Only the first character of gender is kept, so an empty string would throw.
		_gender = characterData.ParseString("gender")[0];
		
		// Names and XP are parallel lists matched by index. Names that HasStat does not know are
		// skipped.
		IList<object> names = characterData.GetList("stats.name");
		IList<object> stats = characterData.GetList("stats.xp");
		
		
		for (int i=0; i<names.Count; i++)
		{
			int xp = Convert.ToInt32(stats[i]);
			string name = Convert.ToString(names[i]);
			
			if (HasStat(name))
			{
				XpBasedAttribute s = GetStat(name);
				s.SetCurrentXp(xp);
			}
		}
		
		career.ParseFromJSON(characterData["career"]);

		// Items are appended to the existing list, and EquipFightItem skips null or empty ids.
		if (characterData.ContainsKey("fight_items"))
		{
			IList<object> items = characterData.GetList("fight_items");
			for (int i=0; i<items.Count; i++)
			{
				EquipFightItem(items[i] as string);
			}
		}
		
		if (characterData.ContainsKey("training_boosts"))
		{
			JsonObject json = characterData.GetObject("training_boosts");
			if (json != null)
			{
				foreach (KeyValuePair<string, object> item in json)
				{
					TrainingBoost boost = new TrainingBoost();
					boost.ParseFromJSON(item.Value);
					AddTrainingBoost(item.Key, boost);
				}
			}
		}

		// A missing injury object leaves the current injury fields unchanged.
		JsonObject injury = characterData.GetObject("injury");
		if (injury != null)
		{
			_injury = injury.ParseString("severity");
			_injuryStart = injury.ParseTime("start");
			_injuryRecovery = injury.ParseTime("end");
		}
	}
	
	private string BuildModelName(string code)
	{
		// For example, gender 'm', weight "light" and code "01" give "m_light_01".
		return string.Format("{0}_{1}_{2}", _gender, _weight, code);
	}
	
	#region Training
	
	//Add a training for the character
	public void AddTraining(TrainingTask task)
	{
		_trainings.Add(task);
	}
	
	//Remove a given training from the character
	public void RemoveTraining(TrainingTask task)
	{
		_trainings.Remove(task);
	}
	
	//Checks if the character has any pending training
	public override bool HasRunningTraining()
	{
		// True even when every task is completed. IsTraining instead requires at least one task
		// that is not completed.
		return _trainings.Count > 0;
	}
	
	//Checks if the character is executing any training
	public override bool IsTraining()
	{
		foreach (TrainingTask task in _trainings)
		{
			if (!task.Completed)
				return true;
		}
		
		return false;
	}
	
	//Returns the list of trainings of the character
	public List<TrainingTask> RunningTasks()
	{
		// Returns the live list, so changes made through it affect this character.
		return _trainings;
	}
	#endregion
	
	
	#region Career
	
	//Career information
	public CharacterCareer career
	{
		get{ return _career; }
		set{ _career = value; }
	}
	#endregion
	
	
	#region Market
	
	//Market status information
	public bool isOnSale
	{
		get { return _onSale; }
		set { _onSale = value; }
	}
	#endregion
	
	
	#region Visual Item Handling
	
	//Insert a fight item into the character
	public void EquipFightItem(string itemId)
	{
		if (!string.IsNullOrEmpty(itemId))
		{
			_fightItems.Add(itemId);
		}
	}
	
	//Remove a fight item from the character
	public void RemoveFightItem(string itemId)
	{
		_fightItems.Remove(itemId);
	}

	public void RemoveFightItem(int index)
	{
		_fightItems.RemoveAt(index);
	}
	
	//Holds the character fight items
	public List<string> fightItems
	{
		get { return _fightItems; }
	}
	
	//Holds the number of slots available in the character
	public int FightItemSlots
	{
		// Values above 4 are stored as 4. Lower values are stored as given.
		get { return _itemSlotCapacity; }
		set 
		{
			if (value > 4)
				_itemSlotCapacity = 4;
			else
				_itemSlotCapacity = value; 
		}
	}
	
	/// <summary>
	/// Copies each stat's base XP from other, which must have every stat this one has, and then
	/// re-derives the training level.
	/// </summary>
	public void CopyStatsXp(Character other)
	{
		foreach (XpBasedAttribute s in _stats.Values)
		{
			XpBasedAttribute o = other.GetStat(s.name);
			s.SetCurrentXp(o.baseXp);
		}
		
		this.ComputeTrainingLevel();
	}
	
	public void ComputeTrainingLevel()
	{
		// Training level XP is the sum of the stats' base XP. For example, 100 + 250 + 50 gives
		// 400.
		int level = 0;
		
		foreach (XpBasedAttribute s in _stats.Values)
		{
			level += s.baseXp;
		}
		
		_trainingLevel.SetCurrentXp(level);
	}
	
	#endregion
	
	
	#region Equipment Handling
	
	//Adds a visual item to the character model and updates stats
	public void SetVisualItem(VisualItem visualItem, bool updateStats)
	{
		_equipments.SetByClass(visualItem);
		
		if (updateStats)
		{
			UpdateStats();
		}
	}
	
	//Adds a visual item to the character model
	public void SetVisualItem(ShopProductProxy product, int level)
	{
		if (product != null)
		{
			_equipments.SetByClass(new VisualItem(product, level, false));
		}
		else 
		{
			Debug.LogError("Trying to equip a null item");
		}
	}
	
	#endregion
	
	
	#region Training Level

	//Attributes which define the training level
	//Related only to the character's stats
	
	public RestorableEnergy energy
	{
		get { return _energy; }
	}
	
	//Gets the training level managed object
	
	public XpBasedAttribute GetTrainingLevel()
	{
		return _trainingLevel;
	}
	
	public float GetActualTrainingLevel()
	{
		float level = 0f;
		
		// Sums the real values of every stat except the one keyed "level".
		foreach (var s in _stats)
		{
			if (s.Key != "level")
				level += s.Value.GetRealValue();
		}
		
		return level;
	}
	
	//Gets the level for this character based on stats
	public int trainingLevel
	{
		get { return _trainingLevel.value; }
	}
	
	public override bool HasTrainingLocked()
	{
		// Training locks once the training level leads the fighting level by the configured delta.
		// For example, with a delta of 3, a training level of 8 against a level of 5 is locked.
		int levelDelta = _trainingLevel.value - _level.value;
	
		return levelDelta >= GameDatabase.Instance.Configuration.trainingLockLevelDelta;
	}
	
	#endregion

	#region Energy Handling
	
	//Restores some energy on the character. This function receives a value from 0 to 100%
	public void RestoreEnergy(int percent)
	{
		_energy.Restore(percent);
	}
	
	//Consumes some energy from the character
	public bool UseEnergy(int value)
	{
		// Returns true only when 0 < value <= current energy. Negative or excessive values log an
		// error, and zero returns false without using anything.
		if (value < 0 || value > _energy.value)
		{
			DbgUtil.Error("Not enought energy. Current {0} Required {1}", _energy.value, value);
			return false;
		}
		else if (value > 0)
		{
			_energy.Use(value);
			return true;
		}
		
		return false;
	}
	
	#endregion
	
	#region Stats Handling
	
	//Called whenever an item is Added or Removed from character
	public void UpdateStats()
	{
		// Modifiers are rebuilt from zero, so an item removed from _equipments stops counting.
		// Each item's statsBoost[k] goes to the stat named CharacterAttributes.stats[k].
		foreach (XpBasedAttribute s in _stats.Values)
		{
			s.ResetModifier();
		}
		
		foreach (VisualItem i in _equipments)
		{
			if (i != null)
			{
				for (int k = 0; k < CharacterAttributes.numStats; k++)
				{
					_stats[CharacterAttributes.stats[k]].modifier += i.statsBoost[k];
				}
			}
		}
		
		foreach (XpBasedAttribute s in _stats.Values)
		{
			s.RecalculateLevel();
		}
	}
	#endregion
	
	public void EarnBelt(ChallengeBelt belt)
	{
		career.belts.UnlockBelt(belt.id);
		// A belt can raise the slot count, capped at 4, and records a SLOTS_INCREASED event for
		// this character.
		if (belt.inc_slot > 0)
		{
			_itemSlotCapacity += belt.inc_slot;
			if (_itemSlotCapacity > 4) _itemSlotCapacity = 4;
			GameManager.Instance.Events.AddCharacterEvent(GameEvents.BoxerEvent.SLOTS_INCREASED, this);
		}
	}
	
	public void AddTrainingBoost(string trainingId, ShopItem item)
	{
		TrainingBoost boost = null;
		
		// Creates the boost entry for a training on first use, then merges each shop item into it.
		if (!this._trainingBoost.TryGetValue(trainingId, out boost))
		{
			boost = new TrainingBoost(trainingId);
			_trainingBoost.Add(trainingId, boost);
		}
		
		boost.MergeBoosts(item);
	}
	
	
	public void AddTrainingBoost(string trainingId, TrainingBoost boost)
	{
		// Dictionary.Add throws if the training id already has a boost.
		_trainingBoost.Add(trainingId, boost);
	}
	
	
	public TrainingBoost GetTrainingBoost(string subActivity)
	{
		TrainingBoost boost = null;
		
		// Returns null when no boost exists for the id.
		if (_trainingBoost.TryGetValue(subActivity, out boost))
		{
			return boost;
		}

		return null;
	}
	
	public void ConsumeTrainingBoost(string trainingId)
	{
		if (_trainingBoost.ContainsKey(trainingId))
		{
			_trainingBoost.Remove(trainingId);
		}
	}
	
	public void ResetTournamentStats()
	{
		// Tournament reset returns the slot count to 1 and clears the belts and tournament wins.
		_itemSlotCapacity = 1;
		career.belts.Reset();
		career.stats.tournamentWins = 0;
	}

	public void UpdateInjured(DateTime now)
	{
		// Heals only when an injury exists and its recovery time is at or before now.
		if (_injury != null && _injuryRecovery <= now)
		{
			Heal();
		}
	}

	public bool Injured
	{
		get { return _injury != null; }
	}

	public DateTime InjuryRecovery
	{
		get { return _injuryRecovery; }
	}

	public DateTime InjuryStart
	{
		get { return _injuryStart; }
	}

	public void ReduceInjuryTime(int duration)
	{
		// Shifts both start and recovery earlier by the given number of seconds. This is skipped
		// after Heal, when recovery is DateTime.MinValue. Example: a recovery at 12:00 reduced by
		// 600 becomes 11:50.
		if (_injuryRecovery != DateTime.MinValue)
		{
			_injuryRecovery = _injuryRecovery.AddSeconds(-duration);
			_injuryStart = _injuryStart.AddSeconds(-duration);
		}
	}

	public string InjurySeverity
	{
		get { return _injury; }
	}
	
	public void SetInjury(string injury, DateTime recovery, DateTime start)
	{
		_injury = injury;
		_injuryRecovery = recovery;
		_injuryStart = start;
		
		// The notification id is "INJ_" plus the character id, which lets Heal cancel the same
		// notification.
		AppNotifications.ScheduleLocal("INJ_" + id, TextManager.GetText("TXT_local_notif_title"), TextManager.GetText("TXT_push_recovered"), _injuryRecovery);
	}

	public void Heal()
	{
		// Clearing severity makes Injured false. The times return to DateTime.MinValue, which
		// ReduceInjuryTime checks.
		_injury = null;
		_injuryRecovery = DateTime.MinValue;
		_injuryStart = DateTime.MinValue;

		AppNotifications.CancelLocal("INJ_" + id);
		Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.CHARACTER_HEALED);
	}
}
