/*
 * Holds a character's identity fields, a table of experience-driven stats keyed by name, a
 * separate level attribute and equipment slots. The XpTable constructor creates one attribute per
 * name in CharacterAttributes.stats. Copy makes another instance share the same stats, level and
 * equipment objects. Bulk helpers walk every stat, and CloneStats builds a separate dictionary.
 * Training queries return fixed defaults that subclasses can override.
 */
using BC.Utils;
using System;
using System.Collections.Generic;

public class AbstractCharacter
{
	protected string _name;
	protected string _alias;
	protected string _nation;
	protected string _weight;
	protected string _model;
	protected string _gym;
	protected char _gender;
	protected string _gymName;

	protected XpBasedAttribute _level;
	protected Dictionary<string, XpBasedAttribute> _stats;

	protected XpTable _xpTable;

	protected EquipmentSlots _equipments;

	/// <summary>
	/// Leaves every field at its default, with stats, equipment and level null, until something
	/// such as Copy assigns them.
	/// </summary>
	protected AbstractCharacter()
	{
	}

	protected AbstractCharacter(XpTable xpTable)
	{
		_stats = new Dictionary<string, XpBasedAttribute>();
		_equipments = new EquipmentSlots();

		_xpTable = xpTable;
		foreach (string stat in CharacterAttributes.stats)
		{
			// Each stat gets its own chart from the table, and Dictionary.Add throws if
			// CharacterAttributes.stats lists a name twice.
			XpBasedAttribute attribute = new XpBasedAttribute(stat, xpTable.GetChart(stat));
			_stats.Add(stat, attribute);
		}
		// The level attribute is built with a null chart, unlike the stats.
		_level = new XpBasedAttribute("level", null);
	}

	protected void Copy(AbstractCharacter share)
	{
		_name	 = share._name;
		_alias 	 = share._alias;
		_weight	 = share._weight;
		_nation = share._nation;
		// These are reference assignments, so both characters share one stats dictionary, level
		// and equipment object, and a change made through one is seen by the other.
		_stats = share._stats;
		_level = share._level;
		_gym = share._gym;
		_gymName = share._gymName;

		_model = share._model;
		_equipments = share._equipments;
	}

	public virtual XpBasedAttribute GetStat(string name)
	{
		// The indexer throws KeyNotFoundException for an unknown name, so call HasStat first when
		// the name may be absent.
		return this._stats[name];
	}

	public virtual bool HasStat(string name)
	{
		return this._stats.ContainsKey(name);
	}

	public virtual bool HasTrainingLocked()
	{
		return true;
	}

	public virtual bool HasRunningTraining()
	{
		return false;
	}

	public virtual bool IsTraining()
	{
		return false;
	}

	#region Visual stuffs

	public EquipmentSlots visualItems 
	{
		get 
		{
			return _equipments;
		}
	}

	public void SetDefaultVisuals()
	{
		// Steps the enum one integer at a time from FIRST up to but excluding LAST, and asks
		// CharacterManager for the default item for this weight and class.
		for (EquipmentClass itemClass = EquipmentClass.FIRST; itemClass < EquipmentClass.LAST; ++itemClass) 
		{			
			_equipments.SetByClass(CharacterManager.GetDefaultItem(_weight, itemClass));
		}
	}

	#endregion

	#region Misc
	public bool IsFat
	{
		get
		{
			// Throws if _model is null; only the suffix is tested.
			return _model.EndsWith("fat");
		}
	}
	public bool IsMale
	{
		get
		{
			// Only uppercase 'M' counts as male.
			return _gender == 'M';
		}
	}

	public string Name
	{
		get { return _name; }
		set { _name = value; }
	}

	public string Alias
	{
		get { return _alias; }
		set { _alias = value; }
	}

    public char Gender
    {
        get { return _gender; }
        set { _gender = value; }
    }

	public string Weight
	{
		get { return _weight; }
		set { _weight = value; }
	}

	public string Nation
	{
		get { return _nation; }
		set { _nation = value; }
	}

	public string Gym
	{
		get { return _gym; }
		set { _gym = value; }
	}

	public string GymName
	{
		get { return _gymName; }
		set { _gymName = value; }
	}

	#endregion

	public int level
    {
		get { return _level.value; }
	}

	public int levelXp
    {
		get { return _level.baseXp; }
	}

	public int maxLevel
    {
		get { return _level.maxLevel; }
	}

	public string Model
	{
		get { return _model; }
		set { _model = value; }
	}

	public XpBasedAttribute GetLevel()
	{
		return _level;
	}

	public void ResetStatsModifiers()
	{
		foreach(KeyValuePair<string, XpBasedAttribute> entry in _stats) {
			entry.Value.ResetModifier(true);
		}
	}

	public void UpdateStatsLevels()
	{
		foreach(KeyValuePair<string, XpBasedAttribute> entry in _stats) {
			entry.Value.RecalculateLevel();
		}
	}

	public Dictionary<string, XpBasedAttribute> CloneStats()
	{
		Dictionary<string, XpBasedAttribute> dest = new Dictionary<string, XpBasedAttribute>(_stats.Count);
		
		Dictionary<string, XpBasedAttribute>.Enumerator iter = _stats.GetEnumerator();
		while (iter.MoveNext())
		{
			// Each entry is a new XpBasedAttribute built from the existing one, so the returned
			// dictionary is a different object from _stats.
			XpBasedAttribute stat = new XpBasedAttribute(iter.Current.Value, null);
			dest.Add(iter.Current.Key, stat);
		}
		return dest;
	}
}
