using System;
using UnityEngine;

/// <summary>
/// The server's UTC clock, kept as an offset from the device clock.
/// </summary>
public class RemoteClock : MonoBehaviour
{
	private TimeSpan _offset = TimeSpan.Zero;

	public DateTime UtcNow
	{
		get { return DateTime.UtcNow + _offset; }
	}

	/// <summary>
	/// Server times have whole seconds, so a difference under one second is left alone rather
	/// than making the clock jitter.
	/// </summary>
	public void SetServerTime(DateTime serverUtc)
	{
		TimeSpan offset = serverUtc - DateTime.UtcNow;
		if (Math.Abs((offset - _offset).TotalSeconds) >= 1.0)
		{
			_offset = offset;
		}
	}
}
