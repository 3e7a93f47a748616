using UnityEngine;

/// <summary>
/// On entering the celebration state machine, leaves combat, zeroes layers 1 and 2, and picks an
/// animation index: 0 or 1 for the winner, 2 or 3 otherwise, since integer Random.Range excludes
/// its upper bound.
/// </summary>
public class Celebration_SMBH : Fighter_SMBH
{
	private int	RANDOM_ANIM_ID = Animator.StringToHash("randomAnim");

	override public void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
	{
		if (fighter != null)
		{
			base.OnStateMachineEnter(animator, stateMachinePathHash);
			animator.SetBool("combat", false);
			animator.SetLayerWeight(1, 0.0f);
			animator.SetLayerWeight(2, 0.0f);

			if (fighter.IsWinner)
			{
				animator.SetInteger(RANDOM_ANIM_ID, Random.Range(0, 2));
			}
			else
			{
				animator.SetInteger(RANDOM_ANIM_ID, Random.Range(2, 4));
			}

		}
	}
}
