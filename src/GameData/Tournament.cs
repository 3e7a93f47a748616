using BC_Json;

/// <summary>
/// A row of a ranking: a player, their rank and points.
/// </summary>
public class ParticipantDetails
{
	public ulong userId;
	public string name;
	public string fbId;
	public int rank;
	public int points;
	public bool isPlayer;
}

/// <summary>
/// A tournament participant: {userId, name, fbId, points, isPlayer, bits}; bit 8 means the
/// server holds the player's own score and name.
/// </summary>
public class TournamentPartecipant : ParticipantDetails, JsonParsable
{
	public int bits;

	public void ParseFromJSON(object data)
	{
		JsonObject json = data as JsonObject;
		userId = json.ParseULong("userId", 0);
		name = json.ParseString("name");
		fbId = json.ParseString("fbId");
		points = json.ParseInt("points", 0);
		isPlayer = json.ParseBool("isPlayer", false);
		bits = json.ParseInt("bits", 0);
	}

	/// <summary>
	/// Sets the local player's picture id and score.
	/// </summary>
	public void update(string userID, int score)
	{
		fbId = userID;
		points = score;
	}

	/// <summary>
	/// Most points first.
	/// </summary>
	public static int SortByScore(TournamentPartecipant a, TournamentPartecipant b)
	{
		return b.points.CompareTo(a.points);
	}
}

/// <summary>
/// A band of tournament ranks, inclusive, with its reward; the top groups promote to the next tier.
/// </summary>
public class TournamentGroup : JsonParsable
{
	public string id;
	public int minBoardPosition;
	public int maxBoardPosition;
	public bool promoteToNextCategory;
	public GenericReward reward = new GenericReward();

	public void ParseFromJSON(object data)
	{
		JsonObject json = data as JsonObject;
		id = json.ParseString("id");
		minBoardPosition = json.ParseInt("minBoardPosition", 0);
		maxBoardPosition = json.ParseInt("maxBoardPosition", 0);
		promoteToNextCategory = json.ParseBool("promoteToNextCategory", false);
		reward.ParseFromJSON(json.GetObject("reward"));
	}
}
