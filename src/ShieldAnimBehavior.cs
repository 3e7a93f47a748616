/*
 * When the attached animation state exits, the animator's ShieldTarget is returned to its start
 * local position.
 */
using UnityEngine;

public class ShieldAnimBehavior : StateMachineBehaviour 
{
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{

	}

	public override void OnStateExit (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{	
		animator.GetComponent<ShieldTarget>().ResetPosition();
	}

}
