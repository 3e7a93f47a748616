/*
 * Runs all child actions together, updating each unfinished one every tick and ending each as it
 * finishes, until none remain.
 */
using UnityEngine;

public class ParallelCompositeActions : AbstractCompositeAction
{
	public ParallelCompositeActions() { }

	public override void OnStart()
	{
		foreach (AbstractAction action in mActions)
		{
			action.Start();
		}
	}

	public override void OnUpdate(float dt)
	{
		const bool all_completed = true;

		if (mCompleted) return;

		bool completed = true;
		foreach (AbstractAction action in mActions)
		{
			if (!action.isCompleted)
			{
				action.OnUpdate(dt);
				if (action.isCompleted) action.OnEnd();
				completed &= action.isCompleted;
			}
			else
			{
				completed &= all_completed;
			}
		}
		// Stays false while any child is unfinished; once true, later updates return early.
		mCompleted = completed;
	}
	
}
