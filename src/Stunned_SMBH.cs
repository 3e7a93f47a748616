using UnityEngine;
using BoxingRules;

public class Stunned_SMBH : Fighter_SMBH
{
	public float timeToRecover;
	private int TimerId = Animator.StringToHash("timer");

	/// <summary>
	/// Marks the fighter knocked out on entry.
	/// </summary>
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (fighter != null)
		{
			fighter.knockout = true;
		}
	}

	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
		if (fighter != null)
		{
			float timerValue = animator.GetFloat(TimerId);

			// Infinity on the timer parameter means no recovery, so knockout is only true once the
			// clip has passed its end.
			if (timerValue != float.PositiveInfinity)
			{
				// if this fighter can recover, start decreasing its timer until we reach zero.
				timerValue -= Time.deltaTime;
				animator.SetFloat(TimerId, timerValue);
			}
			else
			{
				// this fighter has no chance to recover, so wait for the KO animation to end.
				fighter.knockout = (stateInfo.normalizedTime > 1.0f);
			}
		}
	}
}
