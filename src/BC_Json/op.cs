/*
 * Converts between JSON text and plain objects using System.Text.Json. Deserialize parses the text
 * into a JsonDocument and walks its root recursively with ToObject, building a JsonObject for each
 * object and a JsonList for each array. Serialize walks a value recursively with Write into a
 * UTF-8 stream and returns the text. Relaxed escaping leaves non-ASCII letters and HTML signs
 * unescaped.
 */
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace BC_Json
{
	/// <summary>
	/// JSON text to and from JsonObject/JsonList/string/long/double/bool/null. Whole numbers come
	/// back as long (ulong past its range), others as double.
	/// </summary>
	public static class op
	{
		/// <summary>
		/// Gives null for text that is not valid JSON.
		/// </summary>
		public static object Deserialize(string json)
		{
			// Null or empty text gives null without parsing.
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}
			try
			{
				// The document is disposed when the using block ends. ToObject has already copied
				// every string and number out by then, so the result stays valid.
				using (JsonDocument doc = JsonDocument.Parse(json))
				{
					return ToObject(doc.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		/// <summary>
		/// Writes dictionaries as objects, other collections as arrays, numbers and bools as such and
		/// anything else as its string.
		/// </summary>
		public static string Serialize(object value)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				{
					Write(writer, value);
				}
				// The inner using has disposed the writer by this point, which flushes its bytes
				// into the stream before they are read.
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		private static object ToObject(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					JsonObject obj = new JsonObject();
					foreach (JsonProperty property in element.EnumerateObject())
					{
						// With a repeated property name, the later value overwrites the earlier
						// one.
						obj[property.Name] = ToObject(property.Value);
					}
					return obj;
				case JsonValueKind.Array:
					JsonList list = new JsonList();
					foreach (JsonElement item in element.EnumerateArray())
					{
						list.Add(ToObject(item));
					}
					return list;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					long l;
					ulong u;
					// 42 gives a long, 18446744073709551615 gives a ulong, and 1.5 gives a double.
					if (element.TryGetInt64(out l))
					{
						return l;
					}
					if (element.TryGetUInt64(out u))
					{
						return u;
					}
					return element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				// JSON null ends up here and gives null.
				default:
					return null;
			}
		}

		private static void Write(Utf8JsonWriter writer, object value)
		{
			if (value == null)
			{
				writer.WriteNullValue();
			}
			else if (value is string)
			{
				writer.WriteStringValue((string)value);
			}
			else if (value is bool)
			{
				writer.WriteBooleanValue((bool)value);
			}
			else if (value is IDictionary)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					// Keys are written as invariant-culture strings, so an int key 3 becomes "3".
					writer.WritePropertyName(System.Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
					Write(writer, entry.Value);
				}
				writer.WriteEndObject();
			}
			else if (value is IEnumerable)
			{
				writer.WriteStartArray();
				foreach (object item in (IEnumerable)value)
				{
					Write(writer, item);
				}
				writer.WriteEndArray();
			}
			else if (value is float)
			{
				// A float is written as a float rather than widened to double. Widening would turn
				// 0.1f into 0.10000000149011612.
				writer.WriteNumberValue((float)value);
			}
			else if (value is double || value is decimal)
			{
				writer.WriteNumberValue(System.Convert.ToDouble(value, CultureInfo.InvariantCulture));
			}
			else if (value is ulong)
			{
				writer.WriteNumberValue((ulong)value);
			}
			else if (value is int || value is long || value is uint || value is short || value is ushort || value is byte || value is sbyte)
			{
				// Smaller integer types are widened to long.
				writer.WriteNumberValue(System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
			}
			else
			{
				// Any other value, such as an enum, is written as its invariant string, which for
				// an enum is its name.
				writer.WriteStringValue(System.Convert.ToString(value, CultureInfo.InvariantCulture));
			}
		}
	}
}
