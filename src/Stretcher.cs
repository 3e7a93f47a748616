/*
 * Sets the local scale on the chosen axes to the first recorded scale plus the UI root's screen
 * size delta, multiplied by relativeSize and floored at minSize. When anchorBottom is set, the
 * vertical scale is instead the y of this object's position in the anchor's local space plus a
 * scaled pivot offset, and minSize does not apply to it. When updateSize is set, Update repeats
 * this every frame.
 */
using UnityEngine;

public class Stretcher : MonoBehaviour
{
	public enum StretchMode
	{
		None,
		Horizontal,
		Vertical,
		Both
	}

	public StretchMode mode;
	private Vector2 originalScale;
	public Vector2 relativeSize = Vector2.one;
	public Vector2 minSize = Vector2.zero;
	public Transform anchorBottom;
	public bool updateSize = false;

	// Use this for initialization
	void Start () {
		// A zero originalScale means it has not been recorded yet, so whichever of Start or
		// UpdateSize runs first captures it.
		if(originalScale== Vector2.zero)
			originalScale = transform.localScale;
		UpdateSize();
	}
	
	public void UpdateSize () {
		if(originalScale== Vector2.zero){
			originalScale = transform.localScale;
		}
		if(mode != StretchMode.None){
			Vector3 scale = originalScale;
			scale.z= 1;
			UIWidget widget = GetComponent<UIWidget>();
			if(mode == StretchMode.Horizontal || mode== StretchMode.Both){
				// Example: original x 100 and delta 20 with relativeSize 0.5 give 60, which is
				// then raised to minSize.x if that is larger.
				scale.x = originalScale.x + UIRoot.deltaScreenSize.x;
				scale.x *=relativeSize.x;
				scale.x = Mathf.Max(scale.x, minSize.x);
			}
			if(mode == StretchMode.Vertical || mode== StretchMode.Both){
				scale.y = originalScale.y + UIRoot.deltaScreenSize.y;
				scale.y *=relativeSize.y;
				scale.y = Mathf.Max(scale.y, minSize.y);
			}

			if(anchorBottom!=null){
				Vector3 pivotOffset = widget.pivotOffset;
				// need inverse transformation to find point pos from a anchored point
				//pivotOffset - pivot offset is specified in scaled local coordinates
				pivotOffset.y *= widget.relativeSize.y * originalScale.y;   
				Vector3 ypos = anchorBottom.InverseTransformPoint(transform.position);
				ypos.y+= pivotOffset.y; // apply pivot offset
				scale.y = ypos.y;
			}
			transform.localScale = scale;
			widget.MarkAsChanged();
		}
	}

	void Update () {
		if(updateSize )
			UpdateSize();
	}
}
