/*
 * Score settings filled by column name from the importer's current row. The five damage tiers go
 * into a fixed-size array.
 */
using UnityEngine;

public class ScoreParams : CSVImport
{

	public int	RoundScore;
	public int	KoScore;
	public int	BonusKO;
	public float BonusDefenseNorm;
	public float BonusAttackNorm;
	public int	NormalDamageScore;
	public int	HighDamageScore;
	
	public int[]	damageScores = new int[5];
	
	public void FromCSV(CSVImporter importer)
	{

		RoundScore = importer.GetInt("RoundScore", 0);
		KoScore = importer.GetInt("KoScore", 0);
		BonusKO = importer.GetInt("BonusKO", 0);
		
		// damageScores runs from the lowest damage tier at index 0 to the highest at index 4.
		damageScores[0] = importer.GetInt("LowestDamage", 0);
		damageScores[1] = importer.GetInt("LowDamage", 0);
		damageScores[2] = importer.GetInt("NormalDamage", 0);
		damageScores[3] = importer.GetInt("HighDamage", 0);
		damageScores[4] = importer.GetInt("HighestDamage", 0);

	    return;
	}
}
