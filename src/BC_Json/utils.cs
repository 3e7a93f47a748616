using System;
using System.Globalization;

namespace BC_Json
{
	public static class utils
	{
		/// <summary>
		/// Converts a parsed value (number, bool or numeric string); null or a value that fails to
		/// convert gives def.
		/// </summary>
		public static int ParseInt(object value, int def = 0)
		{
			return To(value, def);
		}

		/// <summary>
		/// Parses a string holding a JSON object; other JSON, or invalid text, gives null.
		/// </summary>
		public static JsonObject ObjectFromJson(this string json)
		{
			return op.Deserialize(json) as JsonObject;
		}

		internal static T To<T>(object value, T def)
		{
			if (value == null)
			{
				return def;
			}
			try
			{
				return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return def;
			}
		}
	}
}
