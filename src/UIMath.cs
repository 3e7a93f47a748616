using UnityEngine;

class UIMath
{

	/// <summary>
	/// The bounds are in other's local space, so this lines dest up only when dest's parent uses
	/// that space. min.x is negative for a centred widget. For a 200-wide widget with offset 10:
	/// -100 - 10 = -110, so a larger offset moves further left.
	/// </summary>
	public static void AnchorWidgetToLeft(Transform dest, Transform other, float offset = 0.0f)
	{
		Bounds rspWideBounds = NGUIMath.CalculateRelativeWidgetBounds(other);//in local space
		float self_half = rspWideBounds.min.x/*half*/;//half width (but minbounds is minus value)
		Vector3 pos = dest.localPosition;
		pos.x = self_half - offset;
		dest.localPosition = pos;
	}

	/// <summary>
	/// Mirrors the left case with max.x: 100 + 10 = 110.
	/// </summary>
	public static void AnchorWidgetToRight(Transform dest, Transform other, float offset = 0.0f)
	{
		Bounds rspWideBounds = NGUIMath.CalculateRelativeWidgetBounds(other);//in local space
		float self_half = rspWideBounds.max.x/*half*/;//half width (but minbounds is minus value)
		Vector3 pos = dest.localPosition;
		pos.x = self_half + offset;
		dest.localPosition = pos;
	}

}
