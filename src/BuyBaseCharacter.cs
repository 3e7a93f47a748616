/// <summary>
/// Builds a POST to the marketplace base-buy endpoint, with the character id, name, alias, nation
/// and custom code as arguments.
/// </summary>
internal class BuyBaseCharacter : ChallengeCommand
{
	public BuyBaseCharacter(string characterId, string name, string alias, string nation, string customCode) :
		base(HttpVerb.Post, string.Format("/marketplace/base/buy"))
	{
        SetArg("character", characterId);
		
        SetArg("name", name);
        SetArg("alias", alias);
        SetArg("nation", nation);
        SetArg("custom", customCode);
	}
}
