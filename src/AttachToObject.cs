using UnityEngine;

/// <summary>
/// Keeps this object on the target's position (a marker following a list item).
/// </summary>
public class AttachToObject : MonoBehaviour
{
	public Transform target;

	void LateUpdate()
	{
		if (target != null)
			transform.position = target.position;
	}
}
