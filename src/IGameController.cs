/// <summary>
/// What the minigame HUD reads from the running game.
/// </summary>
public interface IGameController
{
	int SecondsLeft { get; }

	MiniGameScore Score { get; }
}
