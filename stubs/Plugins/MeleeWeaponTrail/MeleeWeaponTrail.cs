// Stand-in for the Melee Weapon Trail script: it keeps whether it emits, for how long and from which object.
using UnityEngine;

public class MeleeWeaponTrail : MonoBehaviour
{
	public bool Emit;
	public float emitTime;
	GameObject mTarget;

	public void SetTarget(GameObject target) { mTarget = target; }
}
