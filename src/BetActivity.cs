/*
 * Fills one bet record from a JSON object. Scalar fields are read by key, with null, false or 0
 * when a key is absent. The two fighters are then read from the nested "matchData" and the pair is
 * ordered so that fighter1 is the side named by "fighter".
 */
using System.Collections.Generic;

public class BetActivity : JsonParsable
{
	public string matchId;
	public string fighter;
	public string winner;
	public Character fighter1;
	public Character fighter2;
	public long matchSeed;
	public bool seen;
	public bool matchSkip;
	public int bet;
	public int gain;

	public void ParseFromJSON(object data)
	{
		BC_Json.JsonObject jdata = data as BC_Json.JsonObject;
		if(jdata != null)
		{
			matchId = jdata.ParseString("matchId", null);
			fighter = jdata.ParseString("fighter", null);
			winner = jdata.ParseString("winner", null);
			seen = jdata.ParseBool("matchSeen", false);
			matchSkip = jdata.ParseBool("matchSkip", false);
			matchSeed = jdata.ParseLong("matchSeed", 0);
			bet = jdata.ParseInt("bet", 0);
			gain = jdata.ParseInt("gain", 0);
			BC_Json.JsonObject match = jdata.GetObject("matchData");
			// "matchData" must hold "fighter1" and "fighter2" objects.
			fighter1 = CharacterManager.ParseCharacter(match.GetObject("fighter1"));
			fighter2 = CharacterManager.ParseCharacter(match.GetObject("fighter2"));
			fighter1.id = "fighter1";
			fighter2.id = "fighter2";
			// The ids are set before the swap, so after it fighter1.id reads "fighter2" while
			// fighter1 holds the backed character.
			if(fighter == "fighter2")
			{
				Character tmp = fighter1;
				fighter1 = fighter2;
				fighter2 = tmp;
			}
		}
		else
		{
			// Data that is not a JSON object leaves every field unchanged.
			DbgUtil.Error("Invalid data. Expecting Dictionary");
		}
	}
}
