/*
 * Base for actions driven by start and update calls. Start clears the completion flag, then runs
 * OnStart. mCompleted is protected, so only subclasses can set it.
 */
using System.Collections.Generic;

public abstract class AbstractAction
{
	protected bool mCompleted;

	public bool isCompleted
	{
		get { return mCompleted; }
	}

	public void Start()
	{
		mCompleted = false;
		OnStart();
	}

	public virtual void OnStart()
	{
	}

	public virtual void OnUpdate(float dt)
	{
	}

	public virtual void OnEnd()
	{
	}
}

public abstract class AbstractCompositeAction : AbstractAction
{
	protected List<AbstractAction> mActions = new List<AbstractAction>();
}
