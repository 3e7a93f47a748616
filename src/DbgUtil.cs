using UnityEngine;

/// <summary>
/// Logging with string.Format arguments; safe from worker threads. A message given without
/// arguments is logged as it is, braces included.
/// </summary>
public static class DbgUtil
{
	public static void Error(string format, params object[] args)
	{
		Debug.LogError(Format(format, args));
	}

	public static void Warning(string format, params object[] args)
	{
		Debug.LogWarning(Format(format, args));
	}

	public static void Log(string format, params object[] args)
	{
		Debug.Log(Format(format, args));
	}

	private static string Format(string format, object[] args)
	{
		return args == null || args.Length == 0 ? format : string.Format(format, args);
	}
}
