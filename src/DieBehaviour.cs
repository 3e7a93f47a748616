using UnityEngine;

public class DieBehaviour : Fighter_SMBH
{
	private float prevTime = 0;

	public float deathTime = 1.1f;
	public float emitParticles = 1.0f;

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		prevTime = 0;
	}

	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
		if (fighter != null)
		{
			// Compares the previous and current normalizedTime so each threshold fires on one
			// frame only. Each threshold is checked on its own, so both can fire on the
			// same frame.
			if (prevTime < emitParticles && stateInfo.normalizedTime > emitParticles)
			{
				ParticleEffects.Instance.EmitDeathPuddle(fighter.koCameraTarget.position);
			}
			if (prevTime < deathTime && stateInfo.normalizedTime > deathTime)
			{
				fighter.knockout = true;
			}

			prevTime = stateInfo.normalizedTime;
		}
	}
}
