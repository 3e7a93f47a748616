/*
 * Base for objects that respond when an attack lands on them.
 */
using UnityEngine;

public abstract class HitReceiver : MonoBehaviour
{
	public abstract void OnHit(AttackID attackId);
}
