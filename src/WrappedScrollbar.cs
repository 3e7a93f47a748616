using UnityEngine;

/// <summary>
/// Scrollbar of a dragged panel along one axis: value is 0 at the start of the content and 1 at
/// its end, size the part of the content in view, and the thumb travels the bar's length
/// accordingly. The content's half-size comes from ComputeBounds (every widget under the panel).
/// </summary>
public class WrappedScrollbar : MonoBehaviour
{
	public UIDraggablePanel dragPanel;
	public bool horizontal;
	public Transform thumb;
	public float length = 100f;

	public float value { get; private set; }
	public float size { get; private set; }

	protected virtual float ComputeBounds()
	{
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(dragPanel.transform);
		return horizontal ? b.extents.x : b.extents.y;
	}

	void LateUpdate()
	{
		if (dragPanel == null || dragPanel.panel == null)
		{
			return;
		}
		float extents = ComputeBounds();
		Vector4 clip = dragPanel.panel.clipRange;
		Vector3 center = dragPanel.bounds.center;
		float viewHalf = (horizontal ? clip.z : clip.w) * 0.5f;
		float viewCenter = horizontal ? clip.x : clip.y;
		float contentCenter = horizontal ? center.x : center.y;
		float before = (viewCenter - viewHalf) - (contentCenter - extents);
		float after = (contentCenter + extents) - (viewCenter + viewHalf);
		float pos = before + after > 0f ? Mathf.Clamp01(before / (before + after)) : 0f;
		value = horizontal ? pos : 1f - pos;
		size = extents > 0f ? Mathf.Clamp01(viewHalf / extents) : 1f;
		if (thumb != null)
		{
			Vector3 p = thumb.localPosition;
			if (horizontal)
			{
				p.x = (value - 0.5f) * length;
			}
			else
			{
				p.y = (0.5f - value) * length;
			}
			thumb.localPosition = p;
		}
	}
}
