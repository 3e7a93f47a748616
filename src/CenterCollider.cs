/*
 * At Start, shifts the BoxCollider's center by the world origin expressed in local space, with
 * depth ignored.
 */
using UnityEngine;

public class CenterCollider : MonoBehaviour {

	// Use this for initialization
	void Start () {
		BoxCollider b = GetComponent<BoxCollider>();
		if(b)
		{
			Vector3 localOrigin = transform.InverseTransformPoint(Vector3.zero);
			localOrigin.z = 0;
			b.center += localOrigin;
		}
	}
}
