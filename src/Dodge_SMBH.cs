/*
 * While a dodge state runs, marks the fighter stunned, reports the dodge to the combat controller
 * in any state not named WaitState, and mutes layer 1. Each frame it counts the animator's "timer"
 * float down by frame time.
 */
using UnityEngine;
using BoxingRules;

public class Dodge_SMBH : Fighter_SMBH
{
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
	{
		if (fighter != null)
		{
			fighter.stunned = true;
			
			if (stateInfo.IsName("WaitState") == false)
			{
				fighter.CombatController.OnBoxerDodge(fighter.fighterModel);
			}
			
			animator.SetLayerWeight(1, 0.0f);
		}
	}
	
	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
	{
		if (fighter != null)
		{
			float value = animator.GetFloat("timer");
			
			// Once the timer is negative it is left alone, so it stops a little below zero.
			if (value >= 0.0f)
			{
				value -= Time.deltaTime;
				animator.SetFloat("timer", value);
			}		
		}
	}
}
