using UnityEngine;

/// <summary>
/// Pulses a tab's scale to draw the player's attention until StopAnim.
/// </summary>
public class ButtonAnim : MonoBehaviour
{
	public float amplitude = 0.15f;
	public float speed = 6f;

	private bool playing;
	private float time;
	private Vector3 baseScale;

	public void StartAnim()
	{
		if (!playing)
			baseScale = transform.localScale;
		playing = true;
		time = 0f;
	}

	public void StopAnim()
	{
		if (playing)
			transform.localScale = baseScale;
		playing = false;
	}

	void Update()
	{
		if (playing)
		{
			time += Time.deltaTime;
			transform.localScale = baseScale * (1f + amplitude * Mathf.Abs(Mathf.Sin(time * speed)));
		}
	}
}
