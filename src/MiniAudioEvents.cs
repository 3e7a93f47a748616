using UnityEngine;

/// <summary>
/// Plays the sound of a hit's rank; Null is a missed target.
/// </summary>
public class MiniAudioEvents : MonoBehaviour
{
	public AudioSource source;
	public AudioClip perfectClip;
	public AudioClip goodClip;
	public AudioClip normalClip;
	public AudioClip badClip;
	public AudioClip missClip;

	public void PlayClipWithRank(QTERank rank)
	{
		AudioClip clip;
		switch (rank)
		{
		case QTERank.Perfect: clip = perfectClip; break;
		case QTERank.Good: clip = goodClip; break;
		case QTERank.Normal: clip = normalClip; break;
		case QTERank.Bad: clip = badClip; break;
		default: clip = missClip; break;
		}

		if (source != null && clip != null)
			source.PlayOneShot(clip);
	}
}
