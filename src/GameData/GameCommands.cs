/// <summary>
/// Builds POST requests for the server. Each constructor passes the verb, and usually the path, to
/// the ChallengeCommand base, then sets named arguments such as challenge, boxer and match ids, a
/// coin stake or a nickname. The minigame commands build their path from the activity id instead.
/// </summary>
public class ChallengeFightMatch : ChallengeCommand
{
	public ChallengeFightMatch(string challengeId, string characterId, int nextMatch) :
		base(HttpVerb.Post, "/challenges/match/start")
	{
		SetArg("challenge_id", challengeId);
		SetArg("character_id", characterId);
		SetArg("match_id", nextMatch);
	}
}

public class MiniGameStarted : ChallengeCommand
{
	/// <summary>
	/// Keeps the started activity on the command, alongside its request arguments.
	/// </summary>
	public TrainingActivity minigame;

	public MiniGameStarted(TrainingActivity info, Character character) :
		base(HttpVerb.Post)
	{
		minigame = info;
		// The path is set after the base call because it embeds the activity id.
		Path = string.Format("/minigames/{0}/start", info.id);
		SetArg("character", character.id);
	}
}

public class MiniGameUnlock : ChallengeCommand
{
	public MiniGameUnlock(TrainingActivity info, Character character) :
		base(HttpVerb.Post)
	{
		Path = string.Format("/minigames/{0}/unlock", info.id);
		SetArg("character", character.id);
	}
}

public class StartBetChallenge : ChallengeCommand
{
	public StartBetChallenge(BettingMatch match, string characterId, int coins) :
		base(HttpVerb.Post, "/betting/current/start")
	{
		SetArg("match_id", match.matchId);
		SetArg("fighter", characterId);
		SetArg("coins", coins);
	}
}

public class ChangeNickName : ChallengeCommand
{
	public ChangeNickName(string nick) :
		base(HttpVerb.Post, "/me/name")
	{
		SetArg("nick", nick);
	}
}
