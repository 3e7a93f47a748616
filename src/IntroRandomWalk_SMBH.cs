using UnityEngine;

public class IntroRandomWalk_SMBH : Fighter_SMBH {
	private float	timer;
	public AnimationClip 	handClip;
	public Vector2	timerRange; 

	int wavingHash = Animator.StringToHash("WaveHand");
	
	public void ResetTimer ()
	{
		timer = Random.Range(timerRange.x, timerRange.y);
	}

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
	{
		if (fighter != null)
		{
			animator.SetLayerWeight(2, 1.0f);
			ResetTimer(); 
		}
	}

	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if (fighter != null) {
			// When the countdown reaches zero, the timer stays at or below zero, so later frames
			// take the else branch until the wave ends.
			if (timer > 0)
			{
				timer -= Time.deltaTime;
				if (timer <= 0f)
				{
					animator.Play("WaveHand", 2);
				}
			}
			else if (!animator.IsInTransition(2))
			{
				// A new wait is drawn only after layer 2 has settled into a state other than
				// WaveHand.
				if (animator.GetCurrentAnimatorStateInfo(2).shortNameHash != wavingHash)
				{
					ResetTimer();
				}
			}
		}
	}	

	/// <summary>
	/// Layer 2 is weighted only while this state runs.
	/// </summary>
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
	{
		if (fighter != null)
		{
			animator.SetLayerWeight(2, 0.0f);
		}
	}
}
