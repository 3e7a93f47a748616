using System.Text;
using UnityEngine;

/// <summary>
/// Formats countdowns; an instance remembers the seconds last shown so a label is rewritten only
/// when they change.
/// </summary>
public class TimerHelper
{
	private static readonly string[] unitKeys = { "TXT_time_d", "TXT_time_h", "TXT_time_m", "TXT_time_s" };
	private static string[] units = { "d", "h", "m", "s" };

	private int _time;

	/// <summary>
	/// Takes the unit letters from the loaded texts when they have them.
	/// </summary>
	public static void InitTimeFormats()
	{
		for (int i = 0; i < unitKeys.Length; i++)
		{
			string text = TextManager.GetText(unitKeys[i]);
			if (!string.IsNullOrEmpty(text) && text != unitKeys[i])
			{
				units[i] = text;
			}
		}
	}

	/// <summary>
	/// Clock form: "mm:ss", or "h:mm:ss" from one hour up; negative counts as 0.
	/// </summary>
	public static string FormatTime(int seconds)
	{
		if (seconds < 0)
		{
			seconds = 0;
		}
		int hours = seconds / 3600;
		if (hours > 0)
		{
			return string.Format("{0}:{1:00}:{2:00}", hours, seconds / 60 % 60, seconds % 60);
		}
		return string.Format("{0:00}:{1:00}", seconds / 60, seconds % 60);
	}

	/// <summary>
	/// Unit form, e.g. "1d 2h 5m 7s" without the zero parts; compact keeps the two largest.
	/// </summary>
	public static string FormatDuration(int seconds, bool compact)
	{
		int[] parts = { seconds / 86400, seconds / 3600 % 24, seconds / 60 % 60, seconds % 60 };
		StringBuilder sb = new StringBuilder();
		int shown = 0;
		for (int i = 0; i < parts.Length && (!compact || shown < 2); i++)
		{
			if (parts[i] > 0)
			{
				if (sb.Length > 0)
				{
					sb.Append(' ');
				}
				sb.Append(parts[i]).Append(units[i]);
				shown++;
			}
		}
		return sb.Length > 0 ? sb.ToString() : "0" + units[3];
	}

	public static bool CheckTimeChanged(int lastTime, int newTime)
	{
		return lastTime != newTime;
	}

	/// <summary>
	/// -1 means no time is shown.
	/// </summary>
	public void SetTime(int seconds)
	{
		_time = seconds;
	}

	public bool isTimeChanged(int seconds)
	{
		return seconds != _time;
	}

	public void FormatTime(GameObject label)
	{
		UITools.SetLabelTime(label, _time);
	}

	public void UpdateTime(int seconds, GameObject label)
	{
		if (isTimeChanged(seconds))
		{
			SetTime(seconds);
			FormatTime(label);
		}
	}
}
