/// <summary>
/// A state of an FSMSystem; the machine sets FSM when the state is added. Empty is a shared state
/// that does nothing.
/// </summary>
public class FSMState
{
	public static readonly FSMState Empty = new FSMState();

	public FSMSystem FSM { get; set; }

	public virtual void OnEnter()
	{
	}

	public virtual void OnExit()
	{
	}

	public virtual void OnUpdate()
	{
	}

	public virtual void OnPush()
	{
	}

	public virtual void OnPop()
	{
	}
}
