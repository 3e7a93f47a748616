using UnityEngine;

public class MaterialGradient : MonoBehaviour {
	
	public Gradient gradient;
	/// <summary>
	/// The time multiplier.
	/// </summary>
	public float timeMultiplier;
	
	Color curColor;
	float time;
	
	Material material;
	// Use this for initialization
	void Start () {
		// Renderer.material gives this renderer its own material copy, so other objects keep their
		// tint.
		material = GetComponent<Renderer>().material;
		
		// The shader must expose _TintColor for the tint to show.
		material.SetColor("_TintColor", Color.white);
	}
	
	// Update is called once per frame
	void Update () {
		// Gradient time is not wrapped; past 1 Evaluate returns the end colour.
		time += Time.deltaTime * timeMultiplier;
		curColor = gradient.Evaluate(time);

		material.SetColor("_TintColor", curColor);
	}
}
