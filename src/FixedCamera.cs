/*
 * A camera mode that snaps the shared camera to this object's position and rotation.
 */
using UnityEngine;

public class FixedCamera : GameCamera {

    public float fov = 50.0f;
    protected bool reset = false;
	
    public override void ActivateCamera()
    {
        enabled = true;
        targetCamera.fieldOfView = fov;
    }
	
	
    public override void DisableCamera()
    {
        enabled = false;
    }
	
    public override void ResetPosition()
    {
        reset = true;
    }
	
    protected virtual void Update()
    {
        // The reset waits for the next Update while the component is enabled and is applied once.
        // After that the camera is left where it is.
        if (reset)
        {
            targetCamera.transform.position = this.transform.position;
            targetCamera.transform.rotation = this.transform.rotation;
            reset = false;
        }
	}
}
