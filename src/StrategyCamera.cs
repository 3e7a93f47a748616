/*
 * The main fight camera. It frames the two fighters from the side of the line joining them and
 * eases toward the computed pose each frame. When a KO target is set, it turns toward that
 * fighter's spine instead. Shakes are started by level through the config thresholds and are added
 * to the rotation after framing. resetPosition makes the next frame snap instead of ease, and
 * Start, activation and SetKoTarget all set it.
 */
using UnityEngine;

public class StrategyCamera : GameCamera {
	
	public HIDCameraConfig               config;
	
	public Transform mainTarget;
    public Transform sparring;

    public float extraDist = 3.0f;
    public float shadowDistance = 8.0f;
    public float gizmoSize = 0.1f;

    public float cameraTransVel;
	public float cameraRotationVel;
	
	
	public Transform koTarget;
	public Transform koTargetSpine;
	
	private bool resetPosition = false;
	
	// Shake
	public float shakeDamping;
	public float shakeStrength;
	private float shakeAlpha = 0;
	private float shakeBeta = 0;
	
	//Ajustes Temporales
	private float shakeTime = 0;
	private float shakeFreq = 0;
	private float shakeAmpl = 0;
	private float shakeF = 0;    	
	

    private Vector3 newPos;
    private Vector3 currentPos;
    private Vector3 newTarget;
    private Vector3 viewDir;
    private Vector3 centerOfAtt;

	
	public void Start()
	{
		resetPosition = true;
	}

	public override void ResetPosition()
	{
		resetPosition = true;	
	}
    public override void ActivateCamera()
    {
        enabled = true;
		
        resetPosition = true;
        
        // Activation always starts in normal framing and drops any KO target left over from
        // before.
        koTarget = null;
        koTargetSpine = null;

        QualitySettings.shadowDistance = shadowDistance;
    }


    public override void DisableCamera()
    {
        enabled = false;
		koTarget = null;
		koTargetSpine = null;
    }
	
    void ShakeCamera()
    {
    	// No shake is applied while time is paused.
    	if(Time.timeScale <= 0.0f)
    		return;
		
        float shakePerlinX = Mathf.PerlinNoise(shakeAlpha, 0.0f) * 2.0f - 1.0f;
        float shakePerlinY = (Mathf.PerlinNoise(0.0f, shakeAlpha) * 2.0f - 1.0f);
        float shakePerlinZ = Mathf.PerlinNoise(shakeBeta, shakeBeta) * 2.0f - 1.0f;
    	
        Quaternion shakeRot = targetCamera.transform.localRotation;
        Vector3 shakeEuler  = shakeRot.eulerAngles;    		
    	

        shakeEuler.x += shakeAmpl * shakePerlinX * shakeF;
        shakeEuler.y += shakeAmpl * shakePerlinY * shakeF;
        shakeEuler.z += shakeAmpl * shakePerlinZ * shakeF;
    	
        targetCamera.transform.localRotation = Quaternion.Euler(shakeEuler);    		
    	
        shakeAlpha = shakeAlpha - shakeFreq * Time.deltaTime;
        shakeBeta  = shakeBeta - shakeFreq * Time.deltaTime;
    	
        // The shake factor falls by shakeDamping per second and stops at 0. Once it reaches 0, the
        // offsets vanish even if shakeTime has not run out.
        shakeF = shakeF - shakeDamping * Time.deltaTime;
        if (shakeF < 0)
            shakeF = 0;
    	
        shakeTime = shakeTime - Time.deltaTime;
    }

    public void Shake(int level)
    {
		
		// A level at or below the weak threshold gives no shake; otherwise the strongest tier
		// whose threshold the level reaches is used. With thresholds 2, 5 and 8, level 6 gives the
		// normal shake and level 3 the weak one.
		if(level <= config.weakShake.threshold)  
			return;
		
		if (level >= config.strongShake.threshold)
		{
			shakeAmpl = 		config.strongShake.shakeStrength;
			shakeFreq =			config.strongShake.shakeVibrato; 
			shakeTime = 		config.strongShake.shakeDuration;
		}
		else if (level >= config.normalShake.threshold)
		{
			shakeAmpl = 		config.normalShake.shakeStrength;
			shakeFreq = 		config.normalShake.shakeVibrato;
			shakeTime = 		config.normalShake.shakeDuration;
		}
		else
		{
			shakeAmpl = 		config.weakShake.shakeStrength;
			shakeFreq = 		config.weakShake.shakeVibrato;
			shakeTime = 		config.weakShake.shakeDuration;
		}
		
        shakeAlpha = Random.Range(-1000f, 1000f);
        shakeBeta = Random.Range(-1000f, 1000f);
        // The starting factor comes from this component's shakeStrength, while the chosen config
        // tier's strength sets the amplitude.
        shakeF = shakeStrength;
    }

    public void LateUpdate()
    {
        // Framing runs first so that the shake changes this frame's computed rotation instead of
        // being overwritten by it.
        CombatCamera();
        DoShake();
    }

    public void SetKoTarget(FighterController controller)
    {
		if (controller != null)
		{
	        koTarget = controller.transform;
	        koTargetSpine = controller.koCameraTarget;
		}
		else
		{
			koTarget = null;
			koTargetSpine = null;
		}

        // The camera snaps to the framing position on the next frame, whether a target was set or
        // cleared.
        resetPosition = true;
    }

    private void DoShake()
    {
        if (shakeTime > 0)
        {
            ShakeCamera();
            shakeTime -= Time.deltaTime;
        }
    }

    private void CombatCamera()
    {
        HIDCameraConfig.Params param = config.cameraParams;


        Vector3 centerOfInterest = (sparring.position + mainTarget.position) * 0.5f;
        Vector3 lookDir = mainTarget.position - sparring.position;
        float initialDist = lookDir.magnitude;
        lookDir.Normalize();
        // right is horizontal and perpendicular to the line between the fighters. The camera backs
        // off along -right by dist, so it views the pair from the side.
        Vector3 right = Vector3.Cross(Vector3.up, lookDir);

        // Both sliders are fractions of half the distance between the fighters. For fighters 4
        // units apart, a centerSlider of 0.5 shifts the camera 1 unit toward mainTarget.
        float centOfIntDisplacement = param.centerSlider * initialDist * 0.5f;
        float targetDisplacement = param.targetSlider * initialDist * 0.5f;
        float dist = param.dist;
        float height = param.height;

        if (targetCamera.fieldOfView != param.fov)
            targetCamera.fieldOfView = param.fov;

        Vector3 newPosition = centerOfInterest - (right * dist);
        newPosition.y += height;
        newPosition += lookDir * centOfIntDisplacement;

        // The look point is built the same way using targetSlider and is raised by height plus
        // targetHeighOffset. It is stored in newTarget before viewDir is turned into a direction.
        viewDir = centerOfInterest + lookDir * targetDisplacement;
        viewDir.y += height + param.targetHeighOffset;

        centerOfAtt = centerOfInterest;

        newTarget = viewDir;
        viewDir -= newPosition;
        viewDir.Normalize();

        Transform camTransform = targetCamera.transform;


        if (koTarget == null)
        {
            if (!resetPosition)
            {
                // The easing factors grow with frame time, and Lerp and Slerp clamp them at 1,
                // which amounts to a snap.
                camTransform.position = Vector3.Lerp(camTransform.position, newPosition, cameraTransVel * Time.deltaTime);
                Quaternion rot = Quaternion.LookRotation(viewDir);
                camTransform.rotation = Quaternion.Slerp(camTransform.rotation, rot, cameraRotationVel * Time.deltaTime);
            }
            else
            {
                resetPosition = false;
                camTransform.position = newPosition;
                camTransform.rotation = Quaternion.LookRotation(viewDir);
            }
        }
        else
        {
            // In KO mode the position only changes on a reset. After that the camera stays in
            // place and only turns.
            if (resetPosition)
            {
                resetPosition = false;
                camTransform.position = newPosition;
            }

            Quaternion targetRot = Quaternion.LookRotation(koTargetSpine.position - camTransform.position);
            camTransform.localRotation = Quaternion.Slerp(camTransform.localRotation, targetRot, Time.deltaTime * cameraRotationVel);
        }

        currentPos = camTransform.localPosition;
        newPos = newPosition;
    }
	
	
    /// <summary>
    /// Cyan marks the current and planned camera positions, black the fighters' midpoint, and red
    /// the look point. The white ray is the planned view direction and the green ray is the
    /// camera's actual forward direction.
    /// </summary>
    void OnDrawGizmos() {

        Gizmos.color = Color.cyan;
        Gizmos.DrawSphere(currentPos, gizmoSize);

        Gizmos.DrawSphere(newPos, gizmoSize);

        Gizmos.color = Color.black;
        Gizmos.DrawSphere(centerOfAtt, gizmoSize);

        Gizmos.color = Color.red;
        Gizmos.DrawSphere(newTarget, gizmoSize);

        Gizmos.color = Color.white;
        Gizmos.DrawRay(currentPos, viewDir);

        Gizmos.color = Color.green;
        Gizmos.DrawRay(currentPos, targetCamera.transform.forward);

        Gizmos.DrawLine(centerOfAtt, newPos);
    }
}
