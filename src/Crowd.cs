/*
 * Starts the object's AudioSource with its own clip on Start and plays one-shot cheer, boo or
 * surprise clips over it; Stop halts that source.
 */
using UnityEngine;
using BoxingRules;

public class Crowd : MonoBehaviour
{
	public AudioClip boooClip;
	public AudioClip surpriseClip;
	public AudioClip cheerClip;
	private AudioSource	audioSrc;

	// Use this for initialization
	void Start ()
	{
		audioSrc = GetComponent<AudioSource>();

		audioSrc.Play();
	}

	public void OnHitEvent(bool human)
	{
		// A true flag cheers and a false flag boos.
		if (human)
		{
			GetComponent<AudioSource>().PlayOneShot(cheerClip);
		}
		else
		{
			GetComponent<AudioSource>().PlayOneShot(boooClip);
		}
	}

	public void Cheer()
	{
		GetComponent<AudioSource>().PlayOneShot(cheerClip);	
	}

	public void Booo()
	{
		GetComponent<AudioSource>().PlayOneShot(boooClip);	
	}

	public void Surprise()
	{
		GetComponent<AudioSource>().PlayOneShot(surpriseClip);	
	}

	public void Stop()
	{
		GetComponent<AudioSource>().Stop();
	}
}
