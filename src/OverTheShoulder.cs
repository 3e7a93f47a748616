/*
 * Places the camera on a sphere around the player's target and aims it at a point on the
 * opponent's target, recomputing both every frame. The activation overrides do nothing.
 */
using UnityEngine;

public class OverTheShoulder : GameCamera {

	public FighterController player;
	public FighterController opponent;

	
	public float teta;
	public float phy;
	public float dist;
	
	public Vector3 offset;
	
	public Vector3 targetOffset;
	
	public float rotateSpeed = 5;


    public override void ActivateCamera()
    {
    }


    public override void DisableCamera()
    {
    }

    public override void ResetPosition()
    {
    }

	// Update is called once per frame
	void LateUpdate () 
	{
	    Vector3 local;

	    // teta is the elevation and phy the azimuth, both in degrees. With teta 0, phy 0 and dist
	    // 2 the local point is (2, 0, 0), while teta 90 puts it 2 units straight up.
	    float rTeta = Mathf.Deg2Rad * teta;
	    float rPhy = Mathf.Deg2Rad * phy;
	    local.y = dist * Mathf.Sin(rTeta);
	    local.x = dist * Mathf.Cos(rTeta) * Mathf.Cos(rPhy);
	    local.z = dist * Mathf.Cos(rTeta) * Mathf.Sin(rPhy);

	    Vector3 point    = player.target.transform.TransformPoint(local + offset);
	    Vector3 lookPoint = opponent.target.transform.TransformPoint(targetOffset);

        Vector3 targetDir       = lookPoint - point;
        Quaternion targetRot    = Quaternion.LookRotation(targetDir,Vector3.up);

	    targetCamera.transform.position = point;
	    targetCamera.transform.rotation = targetRot;
        
	}
}
