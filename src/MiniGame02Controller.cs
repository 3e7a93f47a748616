/*
 * Spawns targets with random lifetimes. On a hit, the boxer punches the bag with a random valid
 * attack, and the bag breaks if breaking is forced or if slow motion is on with a Perfect mean
 * rank. Hit or miss, the respawn coroutine follows.
 */
using UnityEngine;

public class MiniGame02Controller : MiniGameController {
	public BoxingBag boxingBag;
	public bool forceBreaking;

	protected override void CreateRandomTarget()
	{		
		float lifeTime = Random.Range(minTargetLifetime, maxTargetLifetime);	
		targetSpawner.Spawn(lifeTime, maxTargetLifetime, null, OnTargetHit);
	}

	private void OnTargetHit(GameObject hitTarget, float responseTime, bool hit)
	{		
		AfterTargetHitEvent(hitTarget.transform, responseTime);

		if(hit)
		{
			// Here a gameTime of exactly 1 counts as normal speed.
			bool slowMotionActive = gameTime < 1.0f;
			float gameSpeed = (slowMotionActive) ?  slowMotionSpeed : 1.0f;
			bool breakAttack = forceBreaking || (slowMotionActive && score.MeanRank() == QTERank.Perfect);
			boxingBag.SetConfiguration(breakAttack);
			AttackID randomAttackID = RandomUtils.sample(validAttacks);

			boxer.ThrowPunchToTarget(randomAttackID, boxingBag.transform, gameSpeed);

			StartCoroutine(WaitCollisionAndSpawnTarget());
		}
		else
		{
			StartCoroutine(WaitCollisionAndSpawnTarget());
		}
	}
}
