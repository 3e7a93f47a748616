/*
 * Holds the data types for challenges. ChallengeCategory reads a category's type and minimum level
 * from a CSV row. ChallengeRoundResults and ChallengeMatchResults carry a match outcome as JSON.
 * ChallengeMatchResults.ToJSON builds the dictionary sent to the server and nests each round's own
 * ToJSON output. ParseFromJSON reads the same keys back and rebuilds the round list from the
 * nested array.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ChallengeCategory : BaseItemWithIcon {
	public string type;
	public int minLevel;

	public ChallengeCategory() : base() {}

	/// <summary>
	/// Base fields are read first. Column 1 holds the type and column 2 the minimum level, with 0
	/// as the fallback.
	/// </summary>
	override public void FromCSV(CSVImporter importer) {
		base.FromCSV(importer);
		type = importer.GetString(1);
		minLevel = importer.GetInt(2, 0);
	}
}

public class ChallengeRoundResults : JsonParsable {
	public bool playerKO;
	public bool adversaryKO;
	public int winner;

	public ChallengeRoundResults() {}

	public BC_Json.JsonObject ToJSON() {
		BC_Json.JsonObject data = new BC_Json.JsonObject();

		data["playerKO"] = playerKO;
		data["adversaryKO"] = adversaryKO;
		data["winner"] = winner;
		return data;
	}

	/// <summary>
	/// Missing keys fall back to false, false and 0.
	/// </summary>
	public void ParseFromJSON(object data) {
		BC_Json.JsonObject jo = data as BC_Json.JsonObject;
		playerKO = jo.ParseBool("playerKO", false);
		adversaryKO = jo.ParseBool("adversaryKO", false);
		winner = jo.ParseInt("winner", 0);
	}
}

// Json parsable structure
public class ChallengeMatchResults : JsonParsable {
	public List<ChallengeRoundResults> roundResults;
	public long match_seed;
	public int playerScore;
	public int playerScoreBase;
	public int numRoundsWon;
	public int numKO;
	public int roundWinScore;
	public int attackBonus;
	public int defenseBonus;
	public int koBonus;
	public int numAttack;
	public int numDefense;
	public int winner;
	public int humanIndex;
	public int match_id;
	public int injuryFlags;
	public bool ko;
	public bool skip1;
	public bool skip2;
	public bool useSponsored;

	/// Reset results for an empty match
	public ChallengeMatchResults() {
		roundResults = new List<ChallengeRoundResults>();
		playerScore = 0;
		playerScoreBase = 0;
		numRoundsWon = 0;
		numKO = 0;
		numAttack = 0;
		numDefense = 0;
		winner = -1; // tbd
		ko = false;
		match_seed = 0;
		roundWinScore = 0;
		attackBonus = 0;
		defenseBonus = 0;
		koBonus = 0;
		injuryFlags = 0;
		match_id = -1; // simulation not available
	}

	/// Produce a Json structure to send to the server
	public Dictionary<string, object> ToJSON() {
		Dictionary<string, object> data = new Dictionary<string, object>();

		data["matchScore"] = playerScore;
		data["matchScoreBase"] = playerScoreBase;
		data["numKO"] = numKO;
		data["numRoundsWon"] = numRoundsWon;
		data["numAttack"] = numAttack;
		data["numDefense"] = numDefense;
		data["koBonus"] = koBonus;
		data["attackBonus"] = attackBonus;
		data["defenseBonus"] = defenseBonus;
		data["roundWinScore"] = roundWinScore;
		data["humanIndex"] = humanIndex;
		data["flags"] = injuryFlags;
		// The id is sent only once one has been assigned. For example, a freshly constructed
		// result carries no match_id key at all.
		if (match_id != -1) data["match_id"] = match_id;

		List<object> rounds = new List<object>(roundResults.Count);
		foreach (ChallengeRoundResults r in roundResults) {
			rounds.Add(r.ToJSON());
		}
		data["roundResults"] = rounds;
		data["match_seed"] = match_seed;
		data["winner"] = winner;
		data["ko"] = ko;
		data["skip1"] = skip1;
		data["skip2"] = skip2;
		data["useSponsored"] = useSponsored;
		return data;
	}

	/// Parse results from a server
	public void ParseFromJSON(object data) {
		BC_Json.JsonObject jo = data as BC_Json.JsonObject;
		
		if (jo != null) {
			playerScore = jo.ParseInt("matchScore", 0);
			playerScoreBase = jo.ParseInt("matchScoreBase", 0);
			numRoundsWon = jo.ParseInt("numRoundsWon", 0);
			numKO = jo.ParseInt("numKO", 0);
			numAttack = jo.ParseInt("numAttack", 0);
			numDefense = jo.ParseInt("numDefense", 0);
			koBonus = jo.ParseInt("koBonus", 0);
			attackBonus = jo.ParseInt("attackBonus", 0);
			defenseBonus = jo.ParseInt("defenseBonus", 0);
			roundWinScore = jo.ParseInt("roundWinScore", 0);
			humanIndex = jo.ParseInt("humanIndex", 0);
			match_id = jo.ParseInt("match_id", -1);
			match_seed = jo.ParseLong("match_seed", 0L);
			winner = jo.ParseInt("winner", 0);
			ko = jo.ParseBool("ko", false);
			skip1 = jo.ParseBool("skip1", false);
			skip2 = jo.ParseBool("skip2", false);
			useSponsored = jo.ParseBool("useSponsored", false);
			injuryFlags = jo.ParseInt("flags", 0);
			// The round list is replaced by the parsed list, not appended to.
			roundResults = jo.ParseListFromJSON<ChallengeRoundResults>("roundResults");
		}
	}
}
