using System;
using UnityEngine;

/// <summary>
/// Countdown label to a server time; sends OnTimerExpired upwards when it reaches zero.
/// </summary>
public class Timer : MonoBehaviour
{
	private DateTime _end;
	private bool _running;
	private TimerHelper _helper = new TimerHelper();

	public void StartTimer(DateTime end)
	{
		_end = end;
		_running = true;
		_helper.SetTime(-1);
		Update();
	}

	void Update()
	{
		if (!_running)
		{
			return;
		}
		int seconds = Math.Max(0, DateTimeUtils.CeilDeltaSeconds(_end, ChallengeClient.Now));
		_helper.UpdateTime(seconds, gameObject);
		if (seconds == 0)
		{
			_running = false;
			SendMessageUpwards("OnTimerExpired", SendMessageOptions.DontRequireReceiver);
		}
	}
}
