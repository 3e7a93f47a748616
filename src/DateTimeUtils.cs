using System;
using System.Globalization;

/// <summary>
/// Server times are UTC; timestamps are Unix seconds.
/// </summary>
public static class DateTimeUtils
{
	internal static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static long Ticks(DateTime time)
	{
		return (long)Math.Floor((time - Epoch).TotalSeconds);
	}

	public static long ToTimeStamp(DateTime time)
	{
		return Ticks(time);
	}

	/// <summary>
	/// ISO 8601 UTC, as JsonObject.ParseTime reads it back.
	/// </summary>
	public static string ToTimeFormat(DateTime time)
	{
		return time.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
	}

	public static float DeltaSeconds(DateTime a, DateTime b)
	{
		return (float)(a - b).TotalSeconds;
	}

	public static int CeilDeltaSeconds(DateTime a, DateTime b)
	{
		return (int)Math.Ceiling((a - b).TotalSeconds);
	}

	public static DateTime AddSeconds(DateTime time, double seconds)
	{
		return time.AddSeconds(seconds);
	}

	public static DateTime ParseDate(string text, string format)
	{
		return ParseTime(text, format);
	}

	/// <summary>
	/// Text that does not match the format gives DateTime.MinValue.
	/// </summary>
	public static DateTime ParseTime(string text, string format)
	{
		DateTime time;
		return DateTime.TryParseExact(text, format, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time) ? time : DateTime.MinValue;
	}
}
