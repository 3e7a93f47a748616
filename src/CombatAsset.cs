public class CombatAsset
{
	/// <summary>
	/// Damage classes from lowest to highest; the value indexes ScoreParams.damageScores.
	/// </summary>
	public enum HitTypes
	{
		Ugly,
		Weak,
		Medium,
		Strong,
		Critical
	}
}
