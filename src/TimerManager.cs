/*
 * Each timer completes once the current time reaches its end time and is removed as it completes,
 * so it completes at most once.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Runs the ManagedTimers against the server clock; Update is called every frame.
/// </summary>
public class TimerManager : Singleton<TimerManager>
{
	private List<ManagedTimer> _timers = new List<ManagedTimer>();

	internal static DateTime Now
	{
		get { return ChallengeClient.Instance != null ? ChallengeClient.Now : DateTime.UtcNow; }
	}

	public ManagedTimer AddTimer(string name, DateTime end)
	{
		ManagedTimer timer = new ManagedTimer(name, end);
		_timers.Add(timer);
		return timer;
	}

	public void RemoveTimer(ManagedTimer timer)
	{
		_timers.Remove(timer);
	}

	public void ResetTimers()
	{
		_timers.Clear();
	}

	public void Update()
	{
		DateTime now = Now;
		// Iterates a copy so Complete can add or remove timers. The Remove check skips timers
		// already removed during this pass.
		foreach (ManagedTimer timer in _timers.ToArray())
		{
			if (now >= timer.EndTime && _timers.Remove(timer))
			{
				timer.Complete();
			}
		}
	}
}
