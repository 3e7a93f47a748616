/*
 * A fixed camera whose yaw sweeps back and forth between minAngle and maxAngle, with the motion
 * shaped by tweenCurve.
 */
using UnityEngine;

public class EndRoundCamera : FixedCamera
{

	public AnimationCurve tweenCurve;

	public float	tweenTime	= 2; 
	public float 	minAngle 	= 85;
	public float 	maxAngle 	= 95;
	
	private float 	_tweenFactor;
	private float 	_moveTime;

	public override void ActivateCamera()
	{
		base.ActivateCamera();	
		_tweenFactor	= 1 / tweenTime;
		_moveTime		= 0;
	}

	protected override void Update()
	{
		base.Update();
		// With tweenTime 2, _tweenFactor is 0.5, so _moveTime goes from 0 to 1 in two seconds. The
		// sign then flips and it runs back toward 0.
		_moveTime+= Time.deltaTime * _tweenFactor;	
        float value     = tweenCurve.Evaluate(_moveTime);
	    Vector3 angles  = targetCamera.transform.eulerAngles;
		angles.y        = Mathf.Lerp(minAngle,maxAngle,value);

        if (_moveTime >= 1 || _moveTime <= 0)
            _tweenFactor = -_tweenFactor;

        targetCamera.transform.eulerAngles = angles;
    }
}
