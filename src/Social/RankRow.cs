using BC_Json;

/// <summary>
/// A row of a ranking leaderboard: {"userId","name","fbId","points","rank","isPlayer"}.
/// </summary>
public class RankRow : ParticipantDetails, JsonParsable
{
	public RankRow()
	{
	}

	/// <summary>
	/// The player's own row, without a rank until the server answers.
	/// </summary>
	public RankRow(string playerName, string fbUserId)
	{
		name = playerName;
		fbId = fbUserId;
		isPlayer = true;
		rank = -1;
		points = -1;
	}

	public void ParseFromJSON(object data)
	{
		JsonObject json = data as JsonObject;
		userId = json.ParseULong("userId", 0);
		name = json.ParseString("name");
		fbId = json.ParseString("fbId");
		isPlayer = json.ParseBool("isPlayer", false);
		ParseRankScore(json);
	}

	public void ParseRankScore(JsonObject json)
	{
		rank = json.ParseInt("rank", 0);
		points = json.ParseInt("points", 0);
	}
}
