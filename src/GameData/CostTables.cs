using System.Collections.Generic;

/// <summary>
/// Integer columns looked up by the number in column 0: a row applies from its key up to the next
/// row's key, and keys below the first row use the first row. Columns are found by header.
/// </summary>
public class StepTable
{
	List<int> keys = new List<int>();
	Dictionary<string, List<int>> columns = new Dictionary<string, List<int>>();

	public void LoadDescriptor(string data)
	{
		keys.Clear();
		columns.Clear();
		CSVImporter importer = new CSVImporter(data, true, true);
		List<string> headers = importer.Reader.Headers;
		while (importer.MoveNext())
		{
			keys.Add(importer.GetInt(0));
			for (int i = 1; i < headers.Count; i++)
			{
				List<int> column;
				if (!columns.TryGetValue(headers[i], out column))
					columns[headers[i]] = column = new List<int>();
				column.Add(importer.GetInt(i));
			}
		}
	}

	protected bool HasColumn(string column)
	{
		return columns.ContainsKey(column);
	}

	/// <summary>
	/// A missing column gives 100, a percentage that changes nothing.
	/// </summary>
	protected int Get(string column, int key)
	{
		List<int> values;
		if (!columns.TryGetValue(column, out values) || values.Count == 0)
			return 100;
		int row = 0;
		while (row + 1 < keys.Count && keys[row + 1] <= key)
			row++;
		return values[row];
	}
}

/// <summary>
/// DB_TrainingMultipliers: percentages by training level, columns boost.WEIGHT and gain.WEIGHT.
/// </summary>
public class CostMultipliersTable : StepTable
{
	public int GetBoostMultiplier(string weight, int trainingLevel)
	{
		return Get("boost." + weight, trainingLevel);
	}

	public int GetGainMultiplier(string weight, int trainingLevel)
	{
		return Get("gain." + weight, trainingLevel);
	}
}

/// <summary>
/// DB_ItemFightCostMultipliers: price percentages by boxer level, in a CATEGORY.WEIGHT column or,
/// when the category has none, the WEIGHT column.
/// </summary>
public class ItemFightCostTable : StepTable
{
	public int GetCostMultiplier(string category, string weight, int level)
	{
		string column = category + "." + weight;
		return Get(HasColumn(column) ? column : weight, level);
	}
}

/// <summary>
/// DB_QuickSkipMultipliers: challenge quick-skip percentages by boxer level, one WEIGHT column each.
/// </summary>
public class QuickSkipCostTable : StepTable
{
	public int GetChallengeMultiplier(string weight, int level)
	{
		return Get(weight, level);
	}
}

/// <summary>
/// DB_QuickSkipReduction: the percentage of a quick-skip price still due, by the percent of the
/// wait left; columns challenge.WEIGHT, healing.WEIGHT and betting.
/// </summary>
public class QuickSkipReductionTable : StepTable
{
	public int GetChallengeReduction(string weight, int percent)
	{
		return Get("challenge." + weight, percent);
	}

	public int GetHealingReduction(string weight, int percent)
	{
		return Get("healing." + weight, percent);
	}

	public int GetBettingReduction(int percent)
	{
		return Get("betting", percent);
	}
}

/// <summary>
/// DB_BoxerInjuriesCosts: one row per weight and severity. Healing costs gems plus gems_level per
/// boxer level; a rewarded video cuts quickskip seconds.
/// </summary>
public class InjuriesCost
{
	class Row
	{
		public int gems;
		public int gemsPerLevel;
		public int quickSkip;
	}

	Dictionary<string, Row> rows = new Dictionary<string, Row>();

	public void LoadDescriptor(string data)
	{
		rows.Clear();
		CSVImporter importer = new CSVImporter(data, true, true);
		while (importer.MoveNext())
		{
			Row row = new Row();
			row.gems = importer.GetInt("gems");
			row.gemsPerLevel = importer.TryGetInt("gems_level");
			row.quickSkip = importer.TryGetInt("quickskip");
			rows[importer.GetString(0) + "." + importer.GetString("severity")] = row;
		}
	}

	public int GetHealCost(string weight, string severity, int level)
	{
		Row row;
		return rows.TryGetValue(weight + "." + severity, out row) ? row.gems + row.gemsPerLevel * level : 0;
	}

	public int GetQuickSkip(string weight, string severity)
	{
		Row row;
		return rows.TryGetValue(weight + "." + severity, out row) ? row.quickSkip : 0;
	}
}
