/// <summary>
/// A boxer in a friend's gym.
/// </summary>
public class FriendCharacter
{
	public Character character;
}
