/*
 * Scales a UIPanel's clip size or a BoxCollider's size by UIRoot.aspectCorrection, each time from
 * the size captured in Start, so repeated corrections do not compound. Start records that size and
 * applies one correction; with onlyOnce set it disables the component, so Update stops recomputing
 * every frame.
 */
using UnityEngine;

/// <summary>
/// Attach this script to a UIPanel to correct clipping size on aspect ratio changes.
/// </summary>

public class AspectRatioCorrection : MonoBehaviour {
  public enum Mode {
    ClipArea, Collider
  }

  public Mode correctionMode = Mode.ClipArea;
  public bool onlyOnce = false;
  public bool topLeftReference = true;

  // Original size of the clip range or collider.
  Vector4 originalSize;
  
  // Use this for initialization
  void Start() {
    switch (correctionMode) {
      case Mode.ClipArea:
        UIPanel panel = GetComponent<UIPanel>();
        // Only z and w of the clip range are scaled; x and y keep the panel's current values.
        originalSize = panel.clipRange;
        UpdateClipRange();
        break;
      default:
        BoxCollider boxCollider = GetComponent<Collider>() as BoxCollider;
        originalSize = boxCollider.size;
        UpdateBoxCollider();
        break;
    }
    enabled = !onlyOnce;
  }

  // Update is called once per frame
  void Update() {
    switch (correctionMode) {
      case Mode.ClipArea:
        UpdateClipRange();
        break;
      default:
        UpdateBoxCollider();
        break;
    }
  }

  private void UpdateClipRange() {
    UIPanel panel = GetComponent<UIPanel>();
    Vector4 clipRange = panel.clipRange;

    clipRange.z = originalSize.z * UIRoot.aspectCorrection.x;
    clipRange.w = originalSize.w * UIRoot.aspectCorrection.y;

    // The panel is only reassigned when the size actually changes.
    if (!Mathf.Approximately(clipRange.z, panel.clipRange.z)
        || !Mathf.Approximately(clipRange.w, panel.clipRange.w)) {
      panel.clipRange = clipRange;
    }
  }

  private void UpdateBoxCollider() {
    BoxCollider boxCollider = GetComponent<Collider>() as BoxCollider;

    Vector3 size = new Vector3();
    size.x = originalSize.x * UIRoot.aspectCorrection.x;
    size.y = originalSize.y * UIRoot.aspectCorrection.y;
    size.z = originalSize.z;

    Vector3 delta = size - boxCollider.size;

    if (!Mathf.Approximately(delta.x, 0f)
        || !Mathf.Approximately(delta.y, 0f)) {
      boxCollider.size = size;
      // Keeps the top-left corner fixed: width growing from 100 to 120 gives delta.x 20, moving
      // the center 10 right, and the same height growth moves it 10 down.
      if (topLeftReference) {
        Vector3 center = boxCollider.center;
        center.x += delta.x * 0.5f;
        center.y -= delta.y * 0.5f;
        boxCollider.center = center;
      }
    }
  }
}
