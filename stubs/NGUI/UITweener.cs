// Stand-in for NGUI 2.x: tweens of colour, alpha and scale advanced each frame, and the real-time helper.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public delegate void OnFinished(UITweener tween);

	public OnFinished onFinished;
	public float duration = 1f;
	public float delay;
	float mFactor;
	float mDirection = 1f;
	float mDelayLeft = -1f;

	void Update()
	{
		// Runs once, linearly, on scaled game time. NGUI's tweens default to real time and also
		// offer easing curves, looping and ping-pong.
		float delta = Time.deltaTime;
		if (mDelayLeft < 0f) mDelayLeft = delay;
		if (mDelayLeft > 0f)
		{
			mDelayLeft -= delta;
			if (mDelayLeft > 0f) return;
			delta = -mDelayLeft;
			mDelayLeft = 0f;
		}

		mFactor += (duration > 0f ? delta / duration : 1f) * mDirection;
		if (mFactor >= 1f || mFactor <= 0f)
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;
			if (onFinished != null) onFinished(this);
			return;
		}
		Sample(mFactor, false);
	}

	public void Sample(float factor, bool isFinished) { OnUpdate(Mathf.Clamp01(factor), isFinished); }

	protected abstract void OnUpdate(float factor, bool isFinished);

	public void Play(bool forward)
	{
		mDirection = forward ? 1f : -1f;
		mDelayLeft = -1f;
		if (forward ? mFactor >= 1f : mFactor <= 0f) mFactor = forward ? 0f : 1f;
		enabled = true;
	}

	public void Reset()
	{
		mFactor = mDirection < 0f ? 1f : 0f;
		mDelayLeft = -1f;
		Sample(mFactor, false);
	}
}

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		UIWidget w = GetComponent<UIWidget>();
		if (w != null) w.color = Color.Lerp(from, to, factor);
	}
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		float a = Mathf.Lerp(from, to, factor);
		UIWidget w = GetComponent<UIWidget>();
		UIPanel p = GetComponent<UIPanel>();
		if (w != null) w.alpha = a;
		else if (p != null) p.alpha = a;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void OnUpdate(float factor, bool isFinished) { transform.localScale = Vector3.Lerp(from, to, factor); }
}

public class IgnoreTimeScale : MonoBehaviour
{
	float mRealTime;
	float mRealDelta;
	bool mTimeStarted;

	protected float UpdateRealTimeDelta()
	{
		float now = Time.realtimeSinceStartup;
		mRealDelta = mTimeStarted ? Mathf.Max(0f, now - mRealTime) : 0f;
		mTimeStarted = true;
		mRealTime = now;
		return mRealDelta;
	}
}
