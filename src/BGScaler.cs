/*
 * Sizes the background to the parent UIRoot's active height and the screen's aspect ratio. It then
 * narrows the UITexture's horizontal UV range so that a screen narrower than originalAspect shows
 * a centered slice of the image instead of a squeezed one.
 */
using UnityEngine;


public class BGScaler : MonoBehaviour
{	
	private bool update;
    public float originalAspect = 1.7777778f;
	
	/// <summary>
	/// Scale runs once here and once more on the first Update, because Scale clears the flag after
	/// each run.
	/// </summary>
	void Start () {
		Scale();
		update = true;
	}

    void Update()
    {
		// after a while (when fonts loaded) scale again to check for bounds
        if (update) Scale();
    }
	
	public void Scale () {
		Vector3 scale = transform.localScale;

		UIRoot uiRoot = GetComponentInParent<UIRoot>();
    	scale.y = uiRoot.activeHeight;
		
		int width = Screen.width;
		int height = Screen.height;
		float aspect = ((float)width) / ((float)height);
		scale.x = uiRoot.activeHeight * aspect;
		
		transform.localScale = scale;
		
		float w = scale.y * originalAspect;
		// Example: a 4:3 screen at height 720 gives x=960 and w=1280, so offset=0.375 and the UV
		// runs 0.125–0.875. A wider screen clamps to the full 0–1 range.
		float offset = 0.5f * Mathf.Clamp01(scale.x / w);
		
		UITexture r = GetComponent<UITexture>();
		Rect rect = r.uvRect;
		rect.xMin = 0.5f - offset;
		rect.xMax = 0.5f + offset;
		r.uvRect = rect;

		update = false;
	}	
}
