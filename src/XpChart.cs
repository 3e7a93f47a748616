/*
 * Turns experience points into levels through a table of thresholds, keeps one attribute's xp with
 * percentage bonuses on top, and provides float and int value tables loaded from CSV columns.
 * XpChart holds the xp needed for each level and maps xp to a level by binary search.
 * XpBasedAttribute keeps base xp, derives modded xp from its modifier and boost, and reads its
 * level and progress from a chart it may share with copies. Earning xp changes only the base xp,
 * so LevelUp, RecalculateLevel or SetCurrentXp must run before the level, moddedXp or cappedXp
 * reflect it. Formula1d and TabularFormula return a table entry at a clamped index, or a blend of
 * two entries.
 */
using System.Collections.Generic;

public class XpChart
{
	private string _chartName;
	/// <summary>
	/// Xp needed for each level, expected in ascending order: entry i belongs to level i + 1, so
	/// Count is the number of levels and the last entry is the top level's xp.
	/// </summary>
	private List<int> _xpChart;

	/// <summary>
	/// capacity only presizes the list; the chart starts empty and is filled with AddLevel or
	/// SetChart.
	/// </summary>
	public XpChart(string name, int capacity = 0, bool zeroBased = true)
	{
		_chartName = name;
		_xpChart = new List<int>(capacity);
	}

	public string name		{ get { return _chartName; }}

	public void AddLevel(int xp)
	{
		_xpChart.Add(xp);
	}
	
	public void SetChart(List<int> chart)
	{
		// The given list is stored itself, not copied, so the caller's later changes to it show up
		// here.
		_xpChart = chart;
	}

	/// <summary>
	/// Returns the first index whose threshold is above xp, which is the number of thresholds xp
	/// has reached, at least 1. With chart [0,100,250,500] and xp 120: mid 2 (120 &lt; 250) sets
	/// last to 2, mid 1 (120 &gt;= 100) sets first to 2, and the loop ends with level 2.
	/// </summary>
	private int BinSearchLevel(int xp)
	{
		int first = 0;
		int last = _xpChart.Count;
		while (first < last)
		{
			int mid = (first + last) / 2;
			if (xp < _xpChart[mid])
			{
				last = mid;
			}
			else
			{
				first = mid + 1;
			}
		}
		if (first < 1) first = 1;

		return first;
	}

	public int GetLevel(int xp)
	{
		// Xp at or above the last threshold is the top level, Count, without searching. An empty
		// chart throws here because index -1 is read.
		if (xp >= _xpChart[_xpChart.Count - 1])
		{
			return _xpChart.Count;
		}
		int fastSearch = BinSearchLevel(xp);
		if (fastSearch > 0) return fastSearch;

		return 1;
	}


	public int GetXpForLevel(int level)
	{
		// Levels above the top are clamped to it, so asking for the level after the top returns
		// the top level's xp. Levels below 1 give 1.
		if (level > _xpChart.Count)
		{
			level = _xpChart.Count;
		}
		if (level >= 1) return _xpChart[level - 1];
		return 1;
	}

	public int MaxXp()
	{
		// An empty chart throws.
		return _xpChart[_xpChart.Count - 1];
	}
		
	public int NumLevels	{ get { return _xpChart.Count; } } 
}

public class XpBasedAttribute
{
	/// <summary>
	/// 0 until RecalculateLevel or SetCurrentXp first runs, because the constructors do not compute
	/// it.
	/// </summary>
	private int _currentLevel;
	// base xp
	private int _currentXp;
	// bonus over the base xp (percentage value)
	private int _modifier;
	// top level
	private int _maxLevel;
	// boost over the modified xp (percentage value)
	private int _boost;
	// xp with boosts and permanent gains
	private int _moddedXp;
	// attribute name
	private string _name;

	/// <summary>
	/// A copy made with the copy constructor shares this chart. It stays null when the constructor
	/// gets a null chart, and then every member that reads it throws until SetXpTable is called.
	/// </summary>
	private XpChart _xpChart;

	public XpBasedAttribute(XpBasedAttribute toCopy, string name = null)
	{
		// A null name keeps the source's name. All other state is copied, and the chart reference
		// is shared.
		_name = name == null ? toCopy._name : name;
		_currentXp = toCopy._currentXp;
		_moddedXp = toCopy._moddedXp;
		_currentLevel = toCopy._currentLevel;
		_maxLevel = toCopy._maxLevel;
		_xpChart = toCopy._xpChart;
		_boost = toCopy._boost;
		_modifier = toCopy._modifier;
	}

	public XpBasedAttribute(string name, XpChart chart)
	{
		_currentXp = 0;
		_currentLevel = 0;
		_modifier = 0;
		_boost = 0;
		_moddedXp = 0;
		_name = name;
		if (chart != null)
		{
			_maxLevel = chart.NumLevels;
			_xpChart = chart;
		}
	}

	public void SetXpTable(XpChart chart)
	{
		// The level is not recomputed here; call RecalculateLevel after changing tables.
		_xpChart = chart;
		_maxLevel = chart.NumLevels;
	}

	public XpChart GetXpChart()
	{
		return _xpChart;
	}

	public string name			{ get { return _name; } }
	public int value			{ get { return _currentLevel; } }
	/// <summary>
	/// Level 3 of 5 gives (3 - 1) / (5 - 1) = 0.5, and the top level gives 1. With a single level
	/// this divides zero by zero.
	/// </summary>
	public float valuePercent() { return (_currentLevel  - 1.0f) / (_maxLevel - 1.0f); }
	// current accumulated xp with boosts and mods
	public int moddedXp			{ get { return _moddedXp; } }
	/// <summary>
	/// Modded xp held down to the top level's threshold, so progress never reads past the end of
	/// the chart.
	/// </summary>
	public int cappedXp			{ get { return UnityEngine.Mathf.Min(_moddedXp, _xpChart.GetXpForLevel(_maxLevel)); } }
	// current base xp
	public int baseXp			{ get { return _currentXp; } }
	/// <summary>
	/// At the top level this equals currentLevelXp, because GetXpForLevel clamps the level.
	/// </summary>
	public int nextXp			{ get { return _xpChart.GetXpForLevel(_currentLevel + 1); } }
	public int currentLevelXp	{ get { return _xpChart.GetXpForLevel(_currentLevel); } }
	public int maxLevel			{ get { return _maxLevel; } }
	public int numLevels		{ get { return _xpChart.NumLevels; } }
	public int getCapXp()
	{
		return _xpChart.GetXpForLevel(_maxLevel);
	}
	// returns true if there is a modifier other than base
	public bool hasModifier		{ get { return _modifier != 0; } }
	// returns true if xp reaches the maximum xp of maximum level
	public bool isCapped		{ get { return _moddedXp >= _xpChart.GetXpForLevel(_maxLevel); } }
	public bool hasBoost		{ get { return _boost != 0; } }
	/// <summary>
	/// Setting modifier or boost directly leaves moddedXp and the level unchanged until
	/// RecalculateLevel runs; SetXpBoost and ResetModifier recompute on their own.
	/// </summary>
	public int modifier		{ get { return _modifier; } set { _modifier = value; } }
	public int boost		{ get { return _boost; } set { _boost = value; } }

	public void SetXpBoost(int percent)
	{
		_boost = percent;
		RecalculateLevel();
	}

	public void ResetModifier(bool recomputeLevel = true)
	{
		_modifier = 0;
		if (recomputeLevel) RecalculateLevel();
	}

	public void RecalculateLevel()
	{
		// Level comes from modded xp, not base xp, so a boost can raise the level without any xp
		// being earned.
		_moddedXp = _ApplyModifiers();
		_currentLevel = _xpChart.GetLevel(_moddedXp);
	}

	public bool LevelUp()
	{
		// Meant to follow EarnXp. It returns true only when the recomputed level is above the one
		// stored before.
		int oldLevel = _currentLevel;
		RecalculateLevel();
		return (_currentLevel > oldLevel);
	}

	public int EarnXp(int xp)
	{
		// Only base xp grows; moddedXp and the level stay stale until LevelUp or RecalculateLevel.
		// The return value is the xp actually added after the cap.
		xp = TryEarnXp(xp);
		_currentXp += xp;
		return xp;
	}

	// make sure we do not pass the highest level
	public int TryEarnXp(int xp)
	{
		// The cap compares base xp with the top level's threshold. With a top threshold of 1000,
		// base 950 and a gain of 100, the gain is cut to 50.
		int totalXp = _xpChart.GetXpForLevel(_maxLevel);
		if (_currentXp + xp > totalXp)
		{
			xp = totalXp - _currentXp;
		}
		return xp;
	}

	/***
	 * this function is tolerant to excess xp earned
	 */
	public int TryLevelUp(int xp)
	{
		// Returns the level that base xp plus the capped gain would reach, ignoring modifier and
		// boost, and changes no state.
		xp = TryEarnXp(xp);
		return _xpChart.GetLevel(_currentXp + xp);
	}

	public void SetCurrentXp(int currentXp)
	{
		_currentXp = currentXp;
		_moddedXp = _ApplyModifiers();
		_currentLevel = _xpChart.GetLevel(_moddedXp);
	}

	public override string ToString ()
	{
		return value.ToString();
	}
	
	public float GetXpResidual()
	{
		float v = 0;
		int nextLevelXp = nextXp;
		int currentLevelXp = this.currentLevelXp;
		int xp = cappedXp;
		// Fraction of the way from this level's threshold to the next. With chart [0,100,250] and
		// modded xp 175 (level 2), (175 - 100) / (250 - 100) = 0.5. At the top level both
		// thresholds are equal, so the result is 0.
		if (nextLevelXp > currentLevelXp)
		{
			v = (float)(xp - currentLevelXp) / (float)(nextLevelXp - currentLevelXp);
		}
		else
		{
			v = 0;
		}
		return v;
	}

	public float GetRealValue()
	{
		float v = GetXpResidual();
		// Level plus progress: the example above gives 2.5.
		return _currentLevel + v;
	}

	// private functions
	private int _ApplyModifiers()
	{
		// Only positive percentages apply, each with integer division and the boost on top of the
		// modifier. Base 200, modifier 10 and boost 50 give 200 * 110 / 100 = 220, then 220 * 150
		// / 100 = 330.
		int moddedXp = _currentXp;
		if (_modifier > 0)
		{
			moddedXp = _currentXp * (100 + _modifier) / 100;
		}
		if (_boost > 0) moddedXp = moddedXp * (100 + _boost) / 100;
		return moddedXp;
	}

	public void Copy( XpBasedAttribute toCopy )
	{
		// Unlike the copy constructor, this keeps this object's own name and chart.
		_currentXp = toCopy._currentXp;
		_moddedXp = toCopy._moddedXp;
		_currentLevel = toCopy._currentLevel;
		_maxLevel = toCopy._maxLevel;
		_boost = toCopy._boost;
		_modifier = toCopy._modifier;
	}
}

public class Formula1d : Formula<float>
{
	/// <summary>
	/// Table entries read by index through eval and lerp.
	/// </summary>
	private List<float> values;

	public Formula1d(int reserve)
	{
		values = new List<float>(reserve);
	}

	public Formula1d(float[] tableValues)
	{
		values = new List<float>(tableValues);
	}

	public static Formula1d[] LoadFormulas(CsvHelper.CsvStreamReader reader, out string[] headers)
	{
		// The first column is a row label and is skipped. Each later header gets one formula, and
		// every record appends its field i to formula i - 1. The returned headers still include
		// the first column.
		reader.ReadHeaders();

		headers = reader.Headers.ToArray();
		Formula1d[] formulas = new Formula1d[reader.Headers.Count - 1];
		for(int i = 1; i < reader.Headers.Count ; i++)
		{
			formulas[i-1] = new Formula1d(50);
		}
		while(reader.ReadRecord())
		{
			for(int i = 1; i < reader.Fields.Count; i++)
			{
				// Invariant culture, so "1.5" reads as one and a half whatever the device locale.
				formulas[i - 1].AddValue(float.Parse(reader.Fields[i], System.Globalization.CultureInfo.InvariantCulture));
			}
		}
		return formulas;
	}

	public float eval(int val)
	{
		// Out-of-range indexes take the nearest end of the table; an empty table throws.
		val = UnityEngine.Mathf.Clamp(val, 0, values.Count - 1);
		return values[val];
	}

	public float lerp(int v1, int v2, float p)
	{
		int i1 = UnityEngine.Mathf.Clamp(v1, 0, values.Count - 1);
		int i2 = UnityEngine.Mathf.Clamp(v2, 0, values.Count - 1);
		// Mathf.Lerp clamps p to 0..1, so lerp(2, 5, 0.5) is the midpoint between entries 2 and 5,
		// and a p above 1 gives entry 5.
		return UnityEngine.Mathf.Lerp(values[i1], values[i2], p);
	}

	public void SetValues(float[] tableValues)
	{
		values.Clear(); 
		values.AddRange(tableValues);
	}
	
	public void AddValue(float value)
	{
		values.Add(value);
	}
	
	public int NumValues { get { return values.Count; } }
}

/// <summary>
/// Integer counterpart of Formula1d, loaded from the same CSV layout.
/// </summary>
public class TabularFormula : Formula<int>
{
	private List<int> values;

	public TabularFormula(int reserve)
	{
		values = new List<int>(reserve);
	}
	
	public TabularFormula(int[] tableValues)
	{
		values = new List<int>(tableValues);
	}
	
	public static TabularFormula[] LoadFormulas(CsvHelper.CsvStreamReader reader, out string[] headers)
	{
		reader.ReadHeaders();
		
		headers = reader.Headers.ToArray();
		TabularFormula[] formulas = new TabularFormula[reader.Headers.Count - 1];
		for(int i = 1; i < reader.Headers.Count ; i++)
		{
			formulas[i-1] = new TabularFormula(50);
		}
		while(reader.ReadRecord())
		{
			for(int i = 1; i < reader.Fields.Count; i++)
			{
				formulas[i - 1].AddValue(int.Parse(reader.Fields[i]));
			}
		}
		return formulas;
	}
	
	public int eval(int val)
	{
		// Indexes are clamped as in Formula1d, and an empty table throws.
		val = UnityEngine.Mathf.Clamp(val, 0, values.Count - 1);
		return values[val];
	}

	public float lerp(int v1, int v2, float p)
	{
		int i1 = UnityEngine.Mathf.Clamp(v1, 0, values.Count - 1);
		int i2 = UnityEngine.Mathf.Clamp(v2, 0, values.Count - 1);
		// The blend is computed in float, so lerp between entries 10 and 15 at 0.5 gives 12.5
		// rather than an int.
		return UnityEngine.Mathf.Lerp(values[i1], values[i2], p);
	}

	public void SetValues(int[] tableValues)
	{
		values.Clear(); 
		values.AddRange(tableValues);
	}

	public void AddValue(int value)
	{
		values.Add(value);
	}

	public int NumValues { get { return values.Count; } }
}
