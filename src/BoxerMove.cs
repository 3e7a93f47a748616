using System.Collections.Generic;

/// <summary>
/// One row of CR_OffensiveMovements / CR_DefensiveMovements: name; power (percent); energy cost;
/// frequency. Probability is the frequency over the table's total once ComputeProbabilities ran.
/// </summary>
public class BoxerMove : CSVImport
{
	public string Name;
	public int Power;
	public int EnergyCost;
	public float Probability;

	public void FromCSV(CSVImporter importer)
	{
		Name = importer.GetString(0);
		Power = importer.GetInt(1);
		EnergyCost = importer.GetInt(2);
		Probability = importer.GetFloat(3);
	}

	public static void ComputeProbabilities(List<BoxerMove> moves)
	{
		float total = 0;
		foreach (BoxerMove move in moves)
			total += move.Probability;

		if (total > 0)
		{
			foreach (BoxerMove move in moves)
				move.Probability /= total;
		}
	}

	/// <summary>
	/// Most frequent first.
	/// </summary>
	public static int SortByFreq(BoxerMove a, BoxerMove b)
	{
		return b.Probability.CompareTo(a.Probability);
	}
}
