/*
 * Tints all child UIWidgets gray or white and remembers the choice, so a gray request made before
 * Start is applied there.
 */
using UnityEngine;

public class GrayWidgets : MonoBehaviour {

	UIWidget[] widgets;
	bool grayed = false;
	public float grayscale = 0.5f;
	Color gray = Color.gray;

	// Use this for initialization
	void Start () {
		widgets = GetComponentsInChildren <UIWidget>();
		// The grayscale value replaces the red, green and blue of the gray tint, while alpha stays
		// as in Color.gray.
		gray.r = grayscale;
		gray.g = grayscale;
		gray.b = grayscale;
		
		if (grayed) {
			SetGray();
		}
	}

	public void SetWidgetGrayed(bool gray){
		if (gray) {
			SetGray ();
		} else {
			SetFullColor ();
		}
	}
	
	public void SetGray(){
		grayed = true;
		if (widgets != null) {
			for (int i = 0; i < widgets.Length; i++) {
				widgets [i].tint = gray;
			}
		}
	}

	public void SetFullColor(){
		grayed = false;
		if (widgets != null) {
			for (int i = 0; i < widgets.Length; i++) {
				widgets [i].tint = Color.white;
			}
		}
	}

}
