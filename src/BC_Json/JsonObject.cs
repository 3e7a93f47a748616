using System;
using System.Collections.Generic;
using System.Globalization;

namespace BC_Json
{
	/// <summary>
	/// A parsed JSON object. The Parse/Get readers give the default (or null) for a missing key or a
	/// value of the wrong kind; a dotted key ("level.xp") is tried as written first, then as a path
	/// through nested objects.
	/// </summary>
	public class JsonObject : Dictionary<string, object>
	{
		public int ParseInt(string key, int def = 0)
		{
			return utils.To(Find(key), def);
		}

		public long ParseLong(string key, long def = 0)
		{
			return utils.To(Find(key), def);
		}

		public ulong ParseULong(string key, ulong def = 0)
		{
			return utils.To(Find(key), def);
		}

		public float ParseFloat(string key, float def = 0f)
		{
			return utils.To(Find(key), def);
		}

		public bool ParseBool(string key, bool def = false)
		{
			return utils.To(Find(key), def);
		}

		public string ParseString(string key, string def = null)
		{
			object value = Find(key);
			if (value == null)
			{
				return def;
			}
			if (value is IConvertible)
			{
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			}
			return op.Serialize(value);
		}

		public string ParseID(string key)
		{
			return ParseString(key, null);
		}

		/// <summary>
		/// Reads Unix seconds (a number or a string of digits) or a date string, taken as UTC. A
		/// missing, empty, zero or unreadable value gives DateTime.MinValue.
		/// </summary>
		public DateTime ParseTime(string key)
		{
			object value = Find(key);
			if (value == null || value is bool)
			{
				return DateTime.MinValue;
			}
			string text = value as string;
			double seconds;
			if (text == null)
			{
				seconds = utils.To(value, 0.0);
			}
			else if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
			{
				DateTime time;
				return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out time) ? time : DateTime.MinValue;
			}
			return seconds == 0 ? DateTime.MinValue : DateTimeUtils.Epoch.AddSeconds(seconds);
		}

		public JsonObject GetObject(string key)
		{
			return Find(key) as JsonObject;
		}

		public JsonList GetList(string key)
		{
			return Find(key) as JsonList;
		}

		public string[] ParseStringArray(string key)
		{
			List<string> list = ParseStrings(key);
			return list == null ? null : list.ToArray();
		}

		/// <summary>
		/// Unlike the other list readers, a missing key gives an empty list.
		/// </summary>
		public List<string> ParseStringList(string key)
		{
			return ParseStrings(key) ?? new List<string>();
		}

		public int[] ParseIntArray(string key)
		{
			JsonList list = GetList(key);
			if (list == null)
			{
				return null;
			}
			int[] result = new int[list.Count];
			for (int i = 0; i < list.Count; i++)
			{
				result[i] = utils.ParseInt(list[i]);
			}
			return result;
		}

		/// <summary>
		/// Merges the numbers of the object at key into target; keys not sent keep their values.
		/// </summary>
		public void ParseDict(string key, Dictionary<string, int> target)
		{
			JsonObject obj = GetObject(key);
			if (obj != null)
			{
				foreach (KeyValuePair<string, object> pair in obj)
				{
					target[pair.Key] = utils.ParseInt(pair.Value);
				}
			}
		}

		/// <summary>
		/// Gives default(T), null for a class, when the key is missing or null.
		/// </summary>
		public T ParseFromJSON<T>(string key) where T : JsonParsable, new()
		{
			object value = Find(key);
			if (value == null)
			{
				return default(T);
			}
			T result = new T();
			result.ParseFromJSON(value);
			return result;
		}

		public T ParseFromJSON<T>() where T : JsonParsable, new()
		{
			T result = new T();
			result.ParseFromJSON(this);
			return result;
		}

		public List<T> ParseListFromJSON<T>(string key) where T : JsonParsable, new()
		{
			JsonList list = GetList(key);
			if (list == null)
			{
				return null;
			}
			List<T> result = new List<T>(list.Count);
			foreach (object item in list)
			{
				T value = new T();
				value.ParseFromJSON(item);
				result.Add(value);
			}
			return result;
		}

		public T[] ParseArrayFromJSON<T>(string key) where T : JsonParsable, new()
		{
			List<T> list = ParseListFromJSON<T>(key);
			return list == null ? null : list.ToArray();
		}

		private List<string> ParseStrings(string key)
		{
			JsonList list = GetList(key);
			if (list == null)
			{
				return null;
			}
			List<string> result = new List<string>(list.Count);
			foreach (object item in list)
			{
				result.Add(item == null ? null : Convert.ToString(item, CultureInfo.InvariantCulture));
			}
			return result;
		}

		private object Find(string key)
		{
			object value;
			if (TryGetValue(key, out value))
			{
				return value;
			}
			int dot = key.IndexOf('.');
			if (dot < 0)
			{
				return null;
			}
			JsonObject parent = Find(key.Substring(0, dot)) as JsonObject;
			return parent == null ? null : parent.Find(key.Substring(dot + 1));
		}
	}
}
