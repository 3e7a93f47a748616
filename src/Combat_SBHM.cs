using UnityEngine;

public class Combat_SBHM : Fighter_SMBH
{	
	override public void OnStateEnter(Animator animator, AnimatorStateInfo  stateInfo, int layerIndex)
	{
		if (fighter != null)
		{
			fighter.OnCombatMode();
			animator.SetLayerWeight(1, 1.0f);
		}
	}

	/// <summary>
	/// Layer 1 carries the combat layer and is set on entry and cleared when the whole state
	/// machine exits.
	/// </summary>
	override public void OnStateMachineExit(Animator animator, int stateMachinePathHash)
	{
		if (fighter != null)
		{
			animator.SetLayerWeight(1, 0.0f);
		}
	}

	override public void OnStateUpdate(Animator animator, AnimatorStateInfo  stateInfo, int layerIndex)
	{
		if (fighter != null)
		{
			fighter.UpdateCombatState();
		}
	}

	// OnStateIK is called at the end of each update after all animations are applied.
	override public void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// Skips the adjustment during transitions and outside combat so that blends are not
		// disturbed.
		if (fighter != null && !animator.IsInTransition(layerIndex) 
			&& animator.GetBool("combat"))
		{
			// keep the target at ground level
			Transform	trans = fighter.target.transform;
			Vector3		pos = trans.localPosition;
			pos.y = 0;
			trans.localPosition = pos;
			fighter.LooAtTarget();
		}
	}
}
