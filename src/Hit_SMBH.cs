/*
 * Drives hit reactions. Entering the state machine disarms KO reporting and mutes layer 1, and
 * entering a Knockout-tagged state arms it. A Knockout or Stunned state then reports the KO once,
 * after a quarter of its clip, and clears "hit". Leaving a Recovery-tagged state calls
 * OnAfterRecovery, and IK pins the animator's height to zero.
 */
using UnityEngine;
using BoxingRules;

public class Hit_SMBH : Fighter_SMBH
{
	private bool notifyKO;

	override public void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
	{
		if (fighter != null)
		{
			notifyKO = false;
			animator.SetLayerWeight(1, 0.0f);
		}
	}

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (fighter != null)
		{
			if (stateInfo.IsTag("Knockout"))
			{
				notifyKO = true;
			}
		}
	}

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (fighter != null)
		{
			if (stateInfo.IsTag("Recovery"))
			{
				fighter.OnAfterRecovery();
			}
		}
	}
	
	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
		if (fighter != null)
		{
			if (stateInfo.IsTag("Knockout") || stateInfo.IsTag("Stunned"))
			{
				if (notifyKO)
				{
					if (stateInfo.normalizedTime >= 0.25f)
					{
						// Disarming before the call makes the report fire only once for each time
						// it is armed.
						notifyKO = false;
						fighter.CombatController.OnBoxerKO(fighter);
						fighter.animator.SetInteger("hit", 0);
					}
				}
			}
		}
	}

	// OnStateIK is called at the end of each update after all animations are applied.
	override public void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (fighter != null)
		{			
			Vector3 pos = animator.transform.localPosition;
			pos.y = 0;
			animator.transform.localPosition = pos;
		}
	}
}
