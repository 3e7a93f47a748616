using UnityEngine;

public class DisableEvents : MonoBehaviour {

	public LayerMask layers;

	// Use this for initialization
	void Start () {
		// Cameras ignore events on the chosen layers and receive them on every other layer.
		GetComponent <Camera>().eventMask = ~layers.value;
	}
}
