// Stand-in for Camera Path Animator: an animator plays for its duration, then raises the finished event and starts the next animation.
using System;
using UnityEngine;

public static class CameraPathEvent
{
	public static event Action animatonFinished;

	internal static void Finished() { if (animatonFinished != null) animatonFinished(); }
}

public class CameraPathBezierAnimator : MonoBehaviour
{
	public CameraPathBezierAnimator nextAnimation;
	public float duration = 2f;
	float mElapsed;
	bool mPlaying;

	public void Play()
	{
		mElapsed = 0f;
		mPlaying = true;
	}

	public void Stop() { mPlaying = false; }

	void Update()
	{
		if (!mPlaying) return;
		mElapsed += Time.deltaTime;
		if (mElapsed < duration) return;
		mPlaying = false;
		CameraPathEvent.Finished();
		if (nextAnimation != null) nextAnimation.Play();
	}
}
