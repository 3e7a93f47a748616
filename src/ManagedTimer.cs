using System;

/// <summary>
/// A countdown to a server time, run by TimerManager; onCompleted fires once when it ends.
/// </summary>
public class ManagedTimer
{
	public Action<ManagedTimer> onCompleted;

	private string _name;
	private DateTime _end;
	private bool _completed;

	public ManagedTimer(string name, DateTime end)
	{
		_name = name;
		_end = end;
	}

	public string Name
	{
		get { return _name; }
	}

	internal DateTime EndTime
	{
		get { return _end; }
	}

	public bool Completed
	{
		get { return _completed; }
	}

	public int RemainingSeconds
	{
		get { return Math.Max(0, DateTimeUtils.CeilDeltaSeconds(_end, TimerManager.Now)); }
	}

	/// <summary>
	/// Stops the countdown without completing it.
	/// </summary>
	public void Stop()
	{
		TimerManager tm = Singleton<TimerManager>.Instance;
		if (tm != null)
		{
			tm.RemoveTimer(this);
		}
	}

	internal void Complete()
	{
		_completed = true;
		if (onCompleted != null)
		{
			onCompleted(this);
		}
	}
}
