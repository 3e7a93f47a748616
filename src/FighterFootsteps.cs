/*
 * Emits dust at a character's feet when animator foot curves cross zero, sending the dust opposite
 * to the character's motion. Init must run before Update to fetch the foot bones, and Update,
 * called each frame, stores the last curve values so it can spot crossings.
 */
using UnityEngine;

public class FighterFootsteps
{
	float lastLeftFoot = 0.0f;
	float lastRightFoot = 0.0f;

	Transform leftFoot;
	Transform rightFoot;

	public  FighterFootsteps()
	{
	}
	
	public void Init(Animator animator)
	{
        leftFoot = animator.GetBoneTransform(HumanBodyBones.LeftFoot);
        rightFoot = animator.GetBoneTransform(HumanBodyBones.RightFoot);
	}
	
	public void Update(Animator animator)
	{
		float footFrame = animator.GetFloat("LeftFoot");
		// Left dust fires on a rise through zero, e.g. -0.2 then 0.1, while the right foot below
		// fires on a fall through zero.
		if (lastLeftFoot < 0.0f && footFrame > 0.0f)
		{
			ParticleSystem dustPs = ParticleEffects.Instance.EmitDust(leftFoot.position);
			AssigneVelocity(dustPs, animator.velocity);
		}
		lastLeftFoot = footFrame;
		
		footFrame = animator.GetFloat("RightFoot");
		if (lastRightFoot > 0.0f && footFrame < 0.0f)
		{
			ParticleSystem dustPs = ParticleEffects.Instance.EmitDust(rightFoot.position);
			AssigneVelocity(dustPs, animator.velocity);
		}
		lastRightFoot = footFrame;
	}

	void AssigneVelocity(ParticleSystem p, Vector3 vel)
	{
		// invert X.
        var velocityModule = p.velocityOverLifetime;
        ParticleSystem.MinMaxCurve curve = velocityModule.x;
        curve.constantMin = -vel.x;
        curve.constantMax = -vel.x;
        velocityModule.x = curve;

        curve = p.velocityOverLifetime.z;
        curve.constantMin = -vel.z;
        curve.constantMax = -vel.z;
        velocityModule.z = curve;
	}
}
