using Boxing.Common;

/// <summary>
/// One match of a challenge: the two fighters built from their characters, the results being
/// filled in and a generator seeded from the match seed, so the same seed plays the same match.
/// fighter1 is index 0 (the player's side), fighter2 index 1.
/// </summary>
public class ChallengeBattle
{
	public Fighter fighter1;
	public Fighter fighter2;
	public ChallengeMatchResults results;
	public IRandomGenerator generator;

	public void Initialize(Challenge challenge, Character player, Character opponent, int playerIndex, bool tutorialMode)
	{
		fighter1 = new Fighter(player, player.id, 0, playerIndex == 0);
		fighter2 = new Fighter(opponent, opponent.id, 1, playerIndex == 1);
		InitResults(challenge.MatchSeed, playerIndex);
	}

	/// <summary>
	/// A betting match is watched: both fighters are run by the AI.
	/// </summary>
	public void InitBetting(Challenge challenge, Character boxer1, Character boxer2, bool tutorialMode)
	{
		fighter1 = new Fighter(boxer1, boxer1.id, 0, false);
		fighter2 = new Fighter(boxer2, boxer2.id, 1, false);
		InitResults(challenge.MatchSeed, -1);
	}

	/// <summary>
	/// Replays stored results: the generator is seeded again from their match seed.
	/// </summary>
	public void SetBattleResults(ChallengeMatchResults matchResults)
	{
		results = matchResults;
		generator = NewGenerator(matchResults.match_seed);
	}

	public Fighter GetFighter(int index)
	{
		return index == 0 ? fighter1 : fighter2;
	}

	public bool Won()
	{
		return results.winner == MatchWinner.Player;
	}

	void InitResults(long seed, int humanIndex)
	{
		results = new ChallengeMatchResults();
		results.match_seed = seed;
		results.humanIndex = humanIndex;
		generator = NewGenerator(seed);
	}

	static IRandomGenerator NewGenerator(long seed)
	{
		RandomGenerator rng = new RandomGenerator();
		rng.SetSeed(seed, 0);
		return rng;
	}
}
