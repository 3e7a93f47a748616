/*
 * Shows a camera's render target on a child UITexture: Init stores the camera and sets it to clear
 * with a solid colour, the next Update copies its targetTexture once, and Release clears it.
 */
using UnityEngine;

public class UIBoxerTexture : MonoBehaviour {
	private RenderTexture tempRenderTexture = null;
	private Camera currentRenderCamera;
	private bool updateTexture = false;

	public void Init(Camera current )
	{
		currentRenderCamera = current;
		currentRenderCamera.clearFlags = CameraClearFlags.SolidColor;
		updateTexture = true;
	}

	// Update is called once per frame
	public void Update () {
		if (updateTexture)
		{
			GetComponentInChildren<UITexture>().mainTexture = currentRenderCamera.targetTexture;

			updateTexture = false;
		}
	}

	public void Release()
	{
		GetComponentInChildren<UITexture>().mainTexture = null;
	}
}
