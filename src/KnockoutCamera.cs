/*
 * Follows a knocked-out fighter. The camera sits at targetOffset in the target's local space and
 * turns toward lookTarget.
 */
using UnityEngine;

public class KnockoutCamera : GameCamera {

	public Transform target;
	public Transform lookTarget;
	public float rotSpeed;
	public Vector3 targetOffset;
	public float fov;
	
	bool resetPosition = false;
	
	public override void ActivateCamera()
	{
		enabled = true;	
		targetCamera.fieldOfView = fov;
		// Makes the first LateUpdate snap into place instead of easing.
		resetPosition = true;
	}
	
	
	public override void DisableCamera()
	{
		enabled = false;
		
	}
	
	public override void ResetPosition()
	{
		// TransformPoint already returns a world point.
		targetCamera.transform.position = target.TransformPoint(targetOffset);
		targetCamera.transform.localRotation = Quaternion.LookRotation(lookTarget.position - targetCamera.transform.position);
		resetPosition = false;
	}

	void LateUpdate () {
	
		if (lookTarget != null && target != null)
		{
			if (resetPosition)
			{
				ResetPosition();
			}
			else
			{
				targetCamera.transform.position = target.TransformPoint(targetOffset);
				Quaternion targetRot = Quaternion.LookRotation(lookTarget.position - targetCamera.transform.position);
				// The turn eases by Time.deltaTime * rotSpeed each frame. With rotSpeed 5 at 60
				// fps, that covers about 0.083 of the remaining angle per frame, and
				// Quaternion.Lerp clamps the factor to 1.
				targetCamera.transform.localRotation = Quaternion.Lerp(targetCamera.transform.localRotation, targetRot, Time.deltaTime * rotSpeed); 
			}
			
		
		}
	}
}
