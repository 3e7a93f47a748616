/*
 * Models one boxer for the length of a fight. The constructor copies identity, stats and fight
 * items from a Character. InitCombatAttributes then derives hp, the four energy pools, injury
 * values and AI parameters from the combat tables. During the fight, callers set the chosen attack
 * and defense strategies and draw energy and hp from the pools. They also spend fight items and
 * fighting techniques, which null out item slots instead of removing them.
 */
using System;
using System.Collections.Generic;

public class Fighter : AbstractCharacter {
	public readonly string id;
	public readonly int index;
	public int hpRestored;

	public int numAttacks;

	public int numInstantAttacks;
	public int attackInSequence;

	public int missDefProb;

	public int score;

	public int numRoundWon;

	RestorableAttribute _hp;

	public RestorableAttribute att1Energy;
	public RestorableAttribute def1Energy;
	public RestorableAttribute att2Energy;
	public RestorableAttribute def2Energy;
	public AttackData attackData;
	public DefenseData defenseData;
	public DamageData damageInfo;

	public BoxingRules.AIParams aiParams;
	RestorableAttribute _currentEnergy;

	List<string> _items;
	List<ShopItem> _koRestoreItems; // items used for restore of hp when in K.O. status
	Dictionary<string, ShopItem> _fightingTechniques;
	bool _human;
	BoxingRules.Strategy _wantedAttack;
	BoxingRules.Strategy _wantedDefense;

	int _koCount;

	int _injuryThreshold;
	int _injuryChance;

	public Fighter(Character character, string fighterId, int idx, bool human) {
		id = fighterId;
		index = idx;
		hpRestored = 0;
		numAttacks = 0;
		numInstantAttacks = 0;
		attackInSequence = 0;
		score = 0;
		numRoundWon = 0;
		_name = character.Name;
		_alias = character.Alias;
		_weight = character.Weight;
		_nation = character.Nation;
		_gender = character.Gender;
		_model = character.Model;
		_level = new XpBasedAttribute(character.GetTrainingLevel(), "level");
		_stats = character.CloneStats();
		_equipments = character.visualItems;
		_human = human;
		_wantedAttack = BoxingRules.Strategy.None;
		_wantedDefense = BoxingRules.Strategy.None;
		// Items are copied into a new list, so nulling slots here leaves character.fightItems
		// unchanged.
		_items = new List<string>(character.fightItems);
		_koRestoreItems = null;
		// The three technique keys are seeded with null, so lookups on them return 0 until
		// SetFightingTecnique stores an item. Any other key is unknown to GetFightingTecnique.
		_fightingTechniques = new Dictionary<string, ShopItem>(4);
		_fightingTechniques["CriticalHit"] = null;
		_fightingTechniques["KoRecovery"] = null;
		_fightingTechniques["Chance"] = null;
		_hp = new RestorableAttribute();
		_koCount = 0;
		_injuryThreshold = 0;
		att1Energy = new RestorableAttribute();
		def1Energy = new RestorableAttribute();
		att2Energy = new RestorableAttribute();
		def2Energy = new RestorableAttribute();
		attackData = new AttackData();
		defenseData = new DefenseData();
		damageInfo = new DamageData();
	}

	// Internal level derived from stats xp
	void UpdateBoxerLevel() {
		// Level follows total base xp. For example, stats with base xp 100, 250 and 50 give the
		// level attribute 400 xp.
		int xp = 0;

		foreach (XpBasedAttribute att in _stats.Values) xp += att.baseXp;
		_level.SetCurrentXp(xp);
	}

	// This should be called after the fighter stats have been calculated (but before the fighting boosts)
	public void InitCombatAttributes(BoxingRules.CombatTables combatTable, SimulationParams simParams, BoxingRules.StrategyAI ai) {
		// This runs first because the injury lookups and the AI parameters below are keyed by
		// level.
		UpdateBoxerLevel();
		DerivateStat hpFormula = combatTable.GetDerivateStat("Hp");
		DerivateStat hpBonusFormula = combatTable.GetDerivateStat("HpBonus");
		DerivateStat attack2Formula = combatTable.GetDerivateStat("EnergyAttack");
		DerivateStat defense2Formula = combatTable.GetDerivateStat("EnergyDefense");

		// Each derived value applies its table formula to the fighter's own primary stat for it.
		// Hp adds the Hp and HpBonus formulas together.
		att2Energy.Set(attack2Formula.value(GetStat(attack2Formula.primary)));
		def2Energy.Set(defense2Formula.value(GetStat(defense2Formula.primary)));
		// The two super pools start from the simulation's start values rather than from stats.
		att1Energy.Set(simParams.SUPER_ATTACK_START, 100);
		def1Energy.Set(simParams.SUPER_DEFENSE_START, 100);
		_hp.Set(hpFormula.value(GetStat(hpFormula.primary)) + hpBonusFormula.value(GetStat(hpBonusFormula.primary)));
		// Injury values come from entries named as Weight followed by .threshold or .chance,
		// evaluated at the fighter's level.
		_injuryThreshold = combatTable.GetDerivateStat(Weight + ".threshold").value(level);
		_injuryChance = combatTable.GetDerivateStat(Weight + ".chance").value(level);
		_koCount = 0;

		aiParams = ai.GetAIParams(level);
		// The miss probability starts at the AI's minimum cap for this level.
		missDefProb = aiParams.AI_MissMinCap;
	}

	// Returns the fighter attribute 'name' value
	public int GetStatValue(string name) {
		// Any name other than level indexes the stats directly, so check HasStat first for names
		// that may be missing.
		return name == "level" ? _level.value : _stats[name].value;
	}

	// Returns the fighter attribute 'name', level included
	public override XpBasedAttribute GetStat(string name) {
		return name == "level" ? _level : _stats[name];
	}

	// Return true if fighter has a stat named 'name' (includes 'level')
	public override bool HasStat(string name) {
		return name == "level" || _stats.ContainsKey(name);
	}

	// Use a fighting enhancer
	public void UseItem(string item) {
		if (_items != null) {
			// Only the first matching slot is cleared. It is set to null instead of removed, so
			// slot indices found through ItemSlot stay valid.
			int idx = _items.IndexOf(item);

			if (idx >= 0) _items[idx] = null;
		}
	}

	// Use a fighting enhancer by slot index. Returns true if success
	// NOTE: index is assumed to be valid.
	public bool UseItem(int index) {
		// A negative index returns false, while an index past the end of the list throws.
		if (_items != null && index >= 0) {
			_items[index] = null;
			return true;
		}
		return false;
	}

	// Returns the index of the 'item' slot inside the item list. -1 if not found
	public int ItemSlot(string item) {
		return _items != null ? _items.IndexOf(item) : -1;
	}

	// Items available for the round
	public List<string> Items {
		get { return _items; }
		set { _items = value; }
	}

	public void ApplyDamage(int damage) {
		_hp.Consume(damage);
	}

	public bool IsHuman { get { return _human; } }
	public int InjuryThreshold { get { return _injuryThreshold; } }
	public int InjuryChance { get { return _injuryChance; } }
	public int KoCount {
    get { return _koCount; }
    set { _koCount = value; }
  }
	public RestorableAttribute hp { get { return _hp; } }

	public BoxingRules.Strategy attack {
		get { return _wantedAttack; }
		set { _wantedAttack = value; }
	}

	public BoxingRules.Strategy defense {
		get { return _wantedDefense; }
		set { _wantedDefense = value; }
	}

	public void ResetStrategy() {
		_wantedAttack = BoxingRules.Strategy.None;
		_wantedDefense = BoxingRules.Strategy.None;
	}

	public void BoostStat(string statName, int value) {
		_stats[statName].SetXpBoost(value);
	}

	/// <summary>
	/// Returns the first upgrade value of the technique's first action, or 0 when the slot is
	/// empty. An unknown or null name is logged and also yields 0.
	/// </summary>
	public int GetFightingTecnique(string tecnique) {
		try {
			ShopItem item = _fightingTechniques[tecnique];

			return item != null ? item.actions[0].updgradeValues[0] : 0;
		}
		catch(KeyNotFoundException) {
			DbgUtil.Error("Invalid fighting tecnique {0}", tecnique);
			return 0;
		}
		catch(ArgumentNullException) {
			DbgUtil.Error("Fighting boost with null tecnique");
			return 0;
		}
	}

	public void SetFightingTecnique(string tecnique, ShopItem item) {
		_fightingTechniques[tecnique] = item;
	}

	/// <summary>
	/// The technique must hold an item. This clears the technique, nulls the first item slot
	/// holding that item's id and returns that slot index, or -1 if no slot matched.
	/// </summary>
	public int ConsumeFightingTechnique(string tecnique) {
		ShopItem item = _fightingTechniques[tecnique];
		_fightingTechniques[tecnique] = null;
		int idx = _items.IndexOf(item.id);
		if (idx >= 0) _items[idx] = null;
		return idx;
	}

	public List<ShopItem> koRestoreItems { get { return _koRestoreItems; } set { _koRestoreItems = value; } }

	public int GetEnergy(BoxingRules.Strategy st) {
		switch (st) {
		case BoxingRules.Strategy.Attack1: return att1Energy.current;
		case BoxingRules.Strategy.Attack2: return att2Energy.current;
		case BoxingRules.Strategy.Defense1: return def1Energy.current;
		case BoxingRules.Strategy.Defense2: return def2Energy.current;
		// None, and any strategy without a pool, reports 0 energy.
		default: return 0;
		}
	}

	public void ConsumeAttack(int cost) {
		// Only Attack2 draws from att2Energy. Every other attack choice, None included, draws from
		// the super attack pool.
		if (attack == BoxingRules.Strategy.Attack2) att2Energy.Consume(cost);
		else att1Energy.Consume(cost);
	}

	public void ConsumeDefense(int cost) {
		// Defense uses the same split: Defense2 draws from def2Energy and anything else from
		// def1Energy.
		if (defense == BoxingRules.Strategy.Defense2) def2Energy.Consume(cost);
		else def1Energy.Consume(cost);
	}

	/// <summary>
	/// Holds the min and max bounds for normal and super attack and defense damage.
	/// </summary>
	public class DamageData {
		public int maxAttack;
		public int minAttack;
		public int maxDefense;
		public int minDefense;
		public int maxSuperAttack;
		public int maxSuperDefense;
		public int minSuperAttack;
		public int minSuperDefense;
	}
}
