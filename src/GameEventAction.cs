/// <summary>
/// An action GameEventsTrigger runs in turn; the next one starts once IsCompleted is true.
/// </summary>
public abstract class GameEventAction
{
	public abstract void Execute(GameEventsTrigger trigger);

	public abstract bool IsCompleted();
}
