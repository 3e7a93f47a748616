/// <summary>
/// A friend in the invite list and whether the player has ticked them.
/// </summary>
public class MultiFbSelectObject
{
	public FbUserInfo info;
	public bool selected;
}
