/*
 * Each LateUpdate, two world-space markers are projected through a source camera, and this
 * camera's normalized viewport is set to the box between them. Its orthographic size scales with
 * the box's height fraction.
 */
using UnityEngine;

/// <summary>
/// This script makes it possible for a camera to show just one section of the unified 2D universe.
/// </summary>

[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
[ExecuteInEditMode]
public class UIViewport : MonoBehaviour
{
    public Camera sourceCamera;
    public Transform topLeft;
    public Transform bottomRight;
    public float fullSize = 1f;

    Camera mCam;

    void Start ()
    {
        mCam = GetComponent<Camera>();
        if (sourceCamera == null) sourceCamera = Camera.main;
    }

    void LateUpdate ()
    {
        if (topLeft != null && bottomRight != null)
        {
            Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
            Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);

            // Viewport y starts at the bottom, hence br.y. For example, on a 1000×500 screen with
            // tl (100,400) and br (600,150), the rect is x 0.1, y 0.3, w 0.5, h 0.5.
            Rect rect = new Rect(tl.x / Screen.width, br.y / Screen.height, (br.x - tl.x) / Screen.width, (tl.y - br.y) / Screen.height);
            // With fullSize 1 and height 0.5 this gives 0.5.
            float newOrthoSize = fullSize * rect.height;

            if (rect != mCam.rect) mCam.rect = rect;
            if (mCam.orthographicSize != newOrthoSize) mCam.orthographicSize = newOrthoSize;
        }
    }
}
