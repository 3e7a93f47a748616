/*
 * Spawns a 2D UI target and moves a 3D shield to the world point that sits behind that target on
 * screen. When a target is hit, the boxer punches the shield with an attack picked by the shield's
 * height relative to the boxer; on a miss the shield goes back to its start position. Either way,
 * the wait-and-respawn coroutine then starts.
 */
using UnityEngine;

public class MiniGame01Controller : MiniGameController 
{
	public ShieldTarget shield;
	public Camera uiCamera;
	public Camera worldCamera;
	public float shieldZFar = 0.5f;

	public float heightLowThr;
	public float heightHighThr;
	public AttackID[] validHigh;
	public AttackID[] validMid;
	public AttackID[] validLow;	

	protected override void OnPlay()
	{
		targetSpawner = gameHud.GetComponent<HitTargetSpawner>();
	}

	protected override void CreateRandomTarget()
	{
		float lifeTime = Random.Range(minTargetLifetime, maxTargetLifetime);	
		GameObject target2d = targetSpawner.Spawn(lifeTime, maxTargetLifetime, null, OnTargetHit);

		SetShieldPosition(target2d);
	}

	public void SetShieldPosition(GameObject target2d)
	{		
		Vector3 screenPoint = uiCamera.WorldToScreenPoint(target2d.transform.position);
		// The target's screen pixel is projected into the world camera at shieldZFar past the near
		// clip plane, which keeps the shield at a fixed depth in front of that camera.
		Vector3 worldPos = worldCamera.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, worldCamera.nearClipPlane + shieldZFar));
		
		shield.SetNewConfiguration(worldPos);
	}

	private void OnTargetHit(GameObject hitTarget, float responseTime, bool hit)
	{		
		AfterTargetHitEvent(hitTarget.transform, responseTime);

		if(hit)
		{
			// A gameTime above 1 gives normal speed, while 1 or below uses slowMotionSpeed.
			float gameSpeed = (gameTime > 1.0f) ?  1.0f :  slowMotionSpeed;
			AttackID randomAttackID = GetRandomAttack(shield.transform.position);

			boxer.ThrowPunchToTarget(randomAttackID, shield.transform, gameSpeed);
		}
		else
		{
			shield.ResetPosition();
		}

		StartCoroutine(WaitCollisionAndSpawnTarget());
	}

	private AttackID GetRandomAttack(Vector3 pos)
	{
		Vector3 relPos = pos - boxer.transform.position;

		// The low band is tested first, so it wins wherever the bands overlap. For example, with
		// thresholds 0.5 and 1.5, a relative y of 1.0 picks validMid.
		if(relPos.y <= heightLowThr)
		{
			return RandomUtils.sample(validLow);
		}
		else if(relPos.y >= heightHighThr)
		{
			return RandomUtils.sample(validHigh);
		}
		else
		{
			return RandomUtils.sample(validMid);
		}
	}
}
