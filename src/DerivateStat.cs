using UnityEngine;

/// <summary>
/// A combat value read from a table whose row is the value of the primary variable (a stat name or
/// "level").
/// </summary>
public class DerivateStat
{
	public string name;
	public string primary;
	public Formula<int> formula;

	public DerivateStat(string statName, string primaryVar, Formula<int> statFormula)
	{
		name = statName;
		primary = primaryVar;
		formula = statFormula;
	}

	public int value(int key)
	{
		return formula.eval(key);
	}

	/// <summary>
	/// Interpolates between the rows of the attribute's level and the next one by the xp gathered
	/// towards it, and floors the result.
	/// </summary>
	public int value(XpBasedAttribute attribute)
	{
		int lvl = attribute.value;
		float perc = attribute.GetXpResidual();
		if (perc > 0)
			return Mathf.FloorToInt(Mathf.Lerp(formula.eval(lvl), formula.eval(lvl + 1), perc));
		return formula.eval(lvl);
	}

	public int value(Fighter fighter)
	{
		return value(fighter.GetStat(primary));
	}
}
