// Stand-in for the game's server: the JSON text it reads and writes (objects, lists, numbers, strings).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace GameServer
{
	public static class Json
	{
		public const string TimeFormat = "yyyy-MM-ddTHH:mm:ssZ";

		public static Dictionary<string, object> Obj(params object[] kv)
		{
			var d = new Dictionary<string, object>();
			for (int i = 0; i + 1 < kv.Length; i += 2)
				d[(string)kv[i]] = kv[i + 1];
			return d;
		}

		public static object Time(DateTime t)
		{
			if (t == DateTime.MinValue) return null;
			return t.ToUniversalTime().ToString(TimeFormat, CultureInfo.InvariantCulture);
		}

		public static string Write(object v)
		{
			var sb = new StringBuilder();
			Write(sb, v);
			return sb.ToString();
		}

		static void Write(StringBuilder sb, object v)
		{
			if (v == null) { sb.Append("null"); return; }
			if (v is string) { Quote(sb, (string)v); return; }
			if (v is bool) { sb.Append((bool)v ? "true" : "false"); return; }
			if (v is DateTime) { Write(sb, Time((DateTime)v)); return; }
			if (v is float || v is double || v is decimal)
			{
				sb.Append(Convert.ToDouble(v).ToString("R", CultureInfo.InvariantCulture));
				return;
			}
			if (v is IDictionary)
			{
				sb.Append('{');
				bool first = true;
				foreach (DictionaryEntry e in (IDictionary)v)
				{
					if (!first) sb.Append(',');
					first = false;
					Quote(sb, e.Key.ToString());
					sb.Append(':');
					Write(sb, e.Value);
				}
				sb.Append('}');
				return;
			}
			if (v is IEnumerable)
			{
				sb.Append('[');
				bool first = true;
				foreach (object o in (IEnumerable)v)
				{
					if (!first) sb.Append(',');
					first = false;
					Write(sb, o);
				}
				sb.Append(']');
				return;
			}
			sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture));
		}

		static void Quote(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default:
						if (c < 0x20 || c > 0x7e) sb.AppendFormat("\\u{0:x4}", (int)c);
						else sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}

		public static object Parse(string s)
		{
			if (string.IsNullOrEmpty(s)) return null;
			int i = 0;
			try { return Value(s, ref i); }
			catch (Exception) { return null; }
		}

		static object Value(string s, ref int i)
		{
			Skip(s, ref i);
			char c = s[i];
			if (c == '{')
			{
				var d = new Dictionary<string, object>();
				i++;
				Skip(s, ref i);
				if (s[i] == '}') { i++; return d; }
				while (true)
				{
					Skip(s, ref i);
					string k = (string)Value(s, ref i);
					Skip(s, ref i);
					i++; // ':'
					d[k] = Value(s, ref i);
					Skip(s, ref i);
					if (s[i++] == '}') return d;
				}
			}
			if (c == '[')
			{
				var l = new List<object>();
				i++;
				Skip(s, ref i);
				if (s[i] == ']') { i++; return l; }
				while (true)
				{
					l.Add(Value(s, ref i));
					Skip(s, ref i);
					if (s[i++] == ']') return l;
				}
			}
			if (c == '"')
			{
				var sb = new StringBuilder();
				i++;
				while (s[i] != '"')
				{
					if (s[i] == '\\')
					{
						i++;
						char e = s[i];
						if (e == 'u') { sb.Append((char)int.Parse(s.Substring(i + 1, 4), NumberStyles.HexNumber)); i += 4; }
						else sb.Append(e == 'n' ? '\n' : e == 'r' ? '\r' : e == 't' ? '\t' : e == 'b' ? '\b' : e == 'f' ? '\f' : e);
					}
					else sb.Append(s[i]);
					i++;
				}
				i++;
				return sb.ToString();
			}
			int start = i;
			while (i < s.Length && ",}] \t\r\n".IndexOf(s[i]) < 0) i++;
			string w = s.Substring(start, i - start);
			if (w == "true") return true;
			if (w == "false") return false;
			if (w == "null") return null;
			long n;
			if (long.TryParse(w, NumberStyles.Integer, CultureInfo.InvariantCulture, out n)) return n;
			return double.Parse(w, CultureInfo.InvariantCulture);
		}

		static void Skip(string s, ref int i)
		{
			while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
		}

		public static int Int(object v, int def = 0)
		{
			if (v == null) return def;
			if (v is bool) return (bool)v ? 1 : 0;
			double d;
			if (double.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				return (int)d;
			return def;
		}

		public static int Int(Dictionary<string, object> d, string key, int def = 0)
		{
			object v;
			return d != null && d.TryGetValue(key, out v) ? Int(v, def) : def;
		}

		public static bool Bool(Dictionary<string, object> d, string key)
		{
			object v;
			if (d == null || !d.TryGetValue(key, out v) || v == null) return false;
			if (v is bool) return (bool)v;
			return Int(v) != 0;
		}
	}
}
