using UnityEngine;

/// <summary>
/// Base of the arena camera scripts. They all drive the one shared Camera, the CameraManager's
/// child camera unless targetCamera is set.
/// </summary>
public abstract class GameCamera : MonoBehaviour
{
	public Camera targetCamera;

	protected virtual void Awake()
	{
		CameraManager manager = GetComponentInParent<CameraManager>();
		if (targetCamera == null && manager != null)
			targetCamera = manager.GetCamera();
	}

	public abstract void ActivateCamera();

	public abstract void DisableCamera();

	public abstract void ResetPosition();
}
