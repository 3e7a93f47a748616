/*
 * Scales the local positions of this object's children by the UI root's aspect correction, and
 * when resizeElements is set, also the scale of each child's sliced sprite and its button's box
 * collider. Start records each child's starting position and sprite scale once. ResizeGrid then
 * multiplies the correction by expansionCorrectionFactor, fixes the unused axis at 1 for the
 * chosen mode, and calls Reposition only when the result differs from the last pair applied.
 * Reposition always works from the recorded values, so repeated calls do not compound.
 */
using UnityEngine;

public class FlexiGrid : MonoBehaviour {

	public enum Mode{
		ExpandHorizontal,
		ExpandVertical,
		ExpandBoth
	}
	public Mode flexibleMode;

	public bool resizeElements;
	public Transform referenceObject;
	
	// Use this for initialization
	void Start () {
		if( referenceObject == null){
			referenceObject = transform;
		}
		// The array is sized to the child count at Start, and Reposition loops over it, so
		// children added later are neither moved nor scaled.
		original = new Vector4[transform.childCount];
		RecomputePositions();
		ResizeGrid();
	}

	private Vector4[] original;
	public bool recomputePositions;

	private void RecomputePositions(){
		for( int i =0; i < transform.childCount; i++){
			UIImageButtonEx b= transform.GetChild(i).GetComponentInChildren<UIImageButtonEx>();
			UISlicedSprite sprite = b.GetComponentInChildren<UISlicedSprite>();
			original[i].x = transform.GetChild(i).localPosition.x;
			original[i].y = transform.GetChild(i).localPosition.y;
			// z and w hold the sprite's starting local scale, which Reposition multiplies when
			// resizeElements is set.
			original[i].z = sprite.transform.localScale.x;
			original[i].w = sprite.transform.localScale.y;

		}
	}



	/// <summary>
	/// These start at 0, so the first ResizeGrid call repositions unless both computed factors are
	/// also 0.
	/// </summary>
	private float correctionH = 0;
	private float correctionV = 0;

	public void ResizeGrid () {
		float scaleH= UIRoot.aspectCorrection.x;
		float scaleV= UIRoot.aspectCorrection.y;
		scaleH *= expansionCorrectionFactor;
		scaleV *= expansionCorrectionFactor;

		if( flexibleMode== Mode.ExpandHorizontal){
			scaleV= 1f;
		}else if(flexibleMode== Mode.ExpandVertical){
			// Vertical mode keeps horizontal scaling at 1, as horizontal mode keeps vertical
			// at 1.
			scaleH= 1f;
		}

		// Example: aspectCorrection.x 1.2, factor 1 and ExpandHorizontal give (1.2, 1), and a
		// later call with the same correction skips Reposition.
		if( scaleH != correctionH || scaleV != correctionV){
			correctionH = scaleH;
			correctionV = scaleV;
			Reposition(correctionH, correctionV);
		}
	}

	protected void Reposition(float scaleH, float scaleV){
		Vector3 newPos = Vector3.one;
		// reposition grid
		for( int i =0; i < original.Length; i++){
			newPos.x = original[i].x;
			newPos.y = original[i].y;
			newPos.x *= scaleH;
			newPos.y *= scaleV;
			// z comes out as 1 because newPos starts as Vector3.one, not as the child's own z.
			transform.GetChild(i).localPosition = newPos;
		}
		if( resizeElements){
			// resize elements widgets
			Vector3 newScale = Vector3.one;
			for( int i =0; i < original.Length; i++){
				UIImageButtonEx b = transform.GetChild(i).GetComponentInChildren<UIImageButtonEx>();
				UISlicedSprite sprite = b.GetComponentInChildren<UISlicedSprite>();
				newScale.x = original[i].z * scaleH;
				newScale.y = original[i].w * scaleV;
				sprite.transform.localScale = newScale;
				
				// adjust also box collider
				BoxCollider box= b.GetComponent<Collider>() as BoxCollider;
				Vector3 size = box.size;
				// The collider takes the new sprite scale directly as its x and y size and keeps
				// its own z.
				size.x = newScale.x;
				size.y = newScale.y;
				box.size = size;
			}
		}
	}

	public float expansionCorrectionFactor = 1f;
}
