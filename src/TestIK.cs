/*
 * Pulls the right hand's IK toward a target taken from the parent MiniFighterControl during part
 * of an animation state. Based on normalized time, the weight ramps from 0 at ikStart to 1 at
 * ikMatch, holds until ikEndStart, and drops back to 0 by ikEnd.
 */
using UnityEngine;

/// <summary>
/// Helper class to match a certain effector with a specific area in the animation.
/// </summary>
public class TestIK : StateMachineBehaviour {
	private Transform matchingTarget;

	public float ikStart, ikMatch, ikEndStart, ikEnd;
	public bool lowTarget;

	public override void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		MiniFighterControl characterControl = animator.GetComponentInParent<MiniFighterControl>();

		if (characterControl != null) 
		{
			// lowTarget selects the mid target, not a low one.
			if (lowTarget)
				matchingTarget = characterControl.matchingTargetMid;
			else
				matchingTarget = characterControl.matchingTargetHi;

			// Weights are cleared on entry so no blend is left over from an earlier state.
			animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 0.0f);
			animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 0.0f);
		}
		else
		{
			// With no MiniFighterControl found, OnStateIK does nothing for this state.
			matchingTarget = null;
		}
	}

	public override void OnStateIK (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{	
		if (matchingTarget != null) 
		{
			float t = stateInfo.normalizedTime;

			// Looping states can give a normalized time above 1, which falls past ikEnd and turns
			// IK off. When t equals ikEndStart exactly, no branch runs and the previous weight
			// stays.
			if((t < ikStart || t > ikEnd))
			{
				animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 0.0f);
				animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 0.0f);
			}
			else if(t < ikEndStart)
			{
				// For example, with ikStart 0.2, ikMatch 0.4 and t 0.3, w = 0.5. Between ikMatch
				// and ikEndStart the clamp holds w at 1.
				float w = Mathf.Clamp01(Mathf.Lerp(0.0f, 1.0f, ( t - ikStart ) / ( ikMatch - ikStart )));
				animator.SetIKPositionWeight(AvatarIKGoal.RightHand, w);
				animator.SetIKRotationWeight(AvatarIKGoal.RightHand, w);
				animator.SetIKPosition(AvatarIKGoal.RightHand, matchingTarget.position);				
				animator.SetIKRotation(AvatarIKGoal.RightHand, matchingTarget.rotation);
			}
			else if(t > ikEndStart)
			{
				// For example, with ikEndStart 0.7, ikEnd 0.9 and t 0.8, w = 0.5.
				float w = Mathf.Clamp01(Mathf.Lerp(1.0f, 0.0f, ( t - ikEndStart ) / ( ikEnd - ikEndStart )));
				animator.SetIKPositionWeight(AvatarIKGoal.RightHand, w);
				animator.SetIKRotationWeight(AvatarIKGoal.RightHand, w);
				animator.SetIKPosition(AvatarIKGoal.RightHand, matchingTarget.position);				
				animator.SetIKRotation(AvatarIKGoal.RightHand, matchingTarget.rotation);
			}
		}
	}
}
