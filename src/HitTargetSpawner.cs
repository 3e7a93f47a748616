using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Puts tap targets on the minigame HUD. A target lives lifeTime seconds; its timer ring shows the
/// time left out of maxLifeTime. onHit gets the target, the seconds until the tap and whether it
/// was tapped; a target left to expire reports MISSED_TIME, slower than any hit rank.
/// </summary>
public class HitTargetSpawner : MonoBehaviour
{
	public const float MISSED_TIME = 100f;

	public GameObject targetPrefab;
	public Vector2 areaMin = new Vector2(-300f, -200f);
	public Vector2 areaMax = new Vector2(300f, 200f);

	public GameObject Spawn(float lifeTime, float maxLifeTime, GameObject prefab, Action<GameObject, float, bool> onHit)
	{
		GameObject target = NGUITools.AddChild(gameObject, prefab != null ? prefab : targetPrefab);
		target.transform.localPosition = new Vector3(Random.Range(areaMin.x, areaMax.x), Random.Range(areaMin.y, areaMax.y), 0f);
		StartCoroutine(RunTarget(target, lifeTime, maxLifeTime, onHit));
		return target;
	}

	IEnumerator RunTarget(GameObject target, float lifeTime, float maxLifeTime, Action<GameObject, float, bool> onHit)
	{
		bool tapped = false;
		UIEventListener.Get(target).onClick = go => tapped = true;
		UIFilledSprite ring = target.GetComponentInChildren<UIFilledSprite>();
		float time = 0f;

		while (!tapped && time < lifeTime)
		{
			if (ring != null && maxLifeTime > 0f)
				ring.fillAmount = (lifeTime - time) / maxLifeTime;
			yield return null;
			time += Time.deltaTime;
		}

		if (onHit != null)
			onHit(target, tapped ? time : MISSED_TIME, tapped);
		Destroy(target);
	}
}
