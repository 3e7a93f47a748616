public class SimulationConfig
{
	/// <summary>
	/// ArenaMode and FIGHT_SIM are the names the results screen and analytics read for a career
	/// match, which is set as ChallengeMode.
	/// </summary>
	public enum SimulationMode
	{
		ChallengeMode,
		BettingMode,
		ArenaMode = ChallengeMode,
		FIGHT_SIM = ChallengeMode
	}

	public Challenge currentChallenge;
	public SimulationMode mode;
	public bool tutorialMode;
	public bool showCombatTutor;
}
