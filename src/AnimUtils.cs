using UnityEngine;

public static class AnimUtils
{
	/// <summary>
	/// Steps a 0..1 value up towards 1 over duration seconds of real time, so it runs the same
	/// while the game is slowed down.
	/// </summary>
	public static float CrossFadeUp(float current, float duration)
	{
		if (duration <= 0f)
		{
			return 1f;
		}
		return Mathf.Min(1f, current + Time.unscaledDeltaTime / duration);
	}
}
