/// <summary>
/// Winner index of a match or round as stored in the results: 0 is the player.
/// </summary>
public struct MatchWinner
{
	public const int Player = 0;

	private int _index;

	public static implicit operator MatchWinner(int index)
	{
		MatchWinner w;
		w._index = index;
		return w;
	}

	public static implicit operator int(MatchWinner winner)
	{
		return winner._index;
	}
}
