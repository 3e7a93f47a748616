/// <summary>
/// Reads a betting match from a JSON object: its id, both odds (0 if absent) and both fighters,
/// whose ids are set to "fighter1" and "fighter2". played is reset to false on every parse.
/// </summary>
public class BettingMatch : JsonParsable
{
	public string matchId;
	public Character fighter1;
	public Character fighter2;
	public float quoteFighter1;
	public float quoteFighter2;

	public bool played;

	public void ParseFromJSON(object data)
	{
		BC_Json.JsonObject jdata = data as BC_Json.JsonObject;
		matchId = jdata.ParseString("matchId", null);
		quoteFighter1 = jdata.ParseFloat("quoteFighter1", 0f);
		quoteFighter2 = jdata.ParseFloat("quoteFighter2", 0f);
		fighter1 = CharacterManager.ParseCharacter(jdata.GetObject("fighter1"));
		fighter2 = CharacterManager.ParseCharacter(jdata.GetObject("fighter2"));
		fighter1.id = "fighter1";
		fighter2.id = "fighter2";

		played = false;
	}
}
