using UnityEngine;

/// <summary>
/// This UIScrollbar can handle only one level of panning
/// </summary>
public class ListViewScrollbar : WrappedScrollbar {

  /// <summary>
  /// Returns the half-size along the scroll axis only; the other axis is ignored, so nested panning
  /// is not handled.
  /// </summary>
  protected override float ComputeBounds() {
    Bounds b = dragPanel.bounds;
    if (horizontal) {
      return b.extents.x;
    } else {
      return b.extents.y;
    }
  }
}
