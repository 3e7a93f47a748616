using UnityEngine;

/// <summary>
/// Called from animation events on attack clips.
/// </summary>
public interface FighterAnimEventDelegate
{
	void OnAttackStartFrame();

	void OnAttackHitFrame();
}

/// <summary>
/// The animation event methods do nothing while no delegate is assigned.
/// </summary>
public class FighterAnimEvents : MonoBehaviour 
{
	public FighterAnimEventDelegate eventDelegate;

	// Event called during attack to tell us the anim move was started
	public void AttackStart()
	{
		if (eventDelegate != null)
		{
			eventDelegate.OnAttackStartFrame();
		}
	}

	// Event called during attack to check if we've hit the target.
	public void AttackHit()
	{
		if (eventDelegate != null)
		{
			eventDelegate.OnAttackHitFrame();
		}
	}
}
