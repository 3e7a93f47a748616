using UnityEngine;

/// <summary>
/// Keeps the minigame's beat from Play on, so targets can be spawned on it.
/// </summary>
public class MinigameTracker : MonoBehaviour
{
	public AudioSource music;
	public float bpm = 120f;

	private float elapsed;
	private bool playing;

	float BeatLength { get { return 60f / bpm; } }

	public void Play()
	{
		elapsed = 0f;
		playing = true;
		if (music != null)
			music.Play();
	}

	public void Stop()
	{
		playing = false;
		if (music != null)
			music.Stop();
	}

	void Update()
	{
		if (playing)
			elapsed += Time.deltaTime;
	}

	public float secondsToNextBeat()
	{
		float beat = BeatLength;
		return beat - elapsed % beat;
	}

	/// <summary>
	/// Seconds to a random beat between minInterval and maxInterval from now; a window holding no
	/// beat gives a random time in it.
	/// </summary>
	public float secondsToBeat(float minInterval, float maxInterval)
	{
		float beat = BeatLength;
		int first = Mathf.CeilToInt((elapsed + minInterval) / beat);
		int last = Mathf.FloorToInt((elapsed + maxInterval) / beat);
		if (last < first)
			return Random.Range(minInterval, maxInterval);
		return Random.Range(first, last + 1) * beat - elapsed;
	}
}
