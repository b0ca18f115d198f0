/*
 * Converts between JSON text and plain values on top of System.Text.Json. Parse turns a
 * JsonDocument's root into values recursively through toPlain. Format walks a value recursively
 * through write into an indented Utf8JsonWriter, then decodes the written bytes as text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace Topten.JsonKit
{
	/// <summary>
	/// Reads and writes JSON as plain values: objects as Dictionary&lt;string, object&gt;, arrays as
	/// List&lt;object&gt;, and strings, booleans, numbers (long when whole, else double) and null.
	/// </summary>
	public static class Json
	{
		public static T Parse<T>(string json)
		{
			using (var document = JsonDocument.Parse(json))
			{
				// A T that doesn't match the root throws InvalidCastException, for example
				// Parse<List<object>> of "{}". Every value is copied out, so results outlive the
				// disposed document.
				return (T)toPlain(document.RootElement);
			}
		}

		public static string Format(object value)
		{
			using (var stream = new MemoryStream())
			{
				using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
				{
					// Disposing the writer before reading the stream flushes its buffered output.
					write(writer, value);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		private static object toPlain(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					var dictionary = new Dictionary<string, object>();
					foreach (var property in element.EnumerateObject())
						dictionary[property.Name] = toPlain(property.Value);
					return dictionary;
				case JsonValueKind.Array:
					var list = new List<object>();
					foreach (var item in element.EnumerateArray())
						list.Add(toPlain(item));
					return list;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					// Whole numbers within long range become long and all others become double.
					// For example, 42 gives 42L, while 2.5 and 9223372036854775808 give doubles.
					if (element.TryGetInt64(out long whole)) return whole;
					return element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		private static void write(Utf8JsonWriter writer, object value)
		{
			switch (value)
			{
				case null:
					writer.WriteNullValue();
					break;
				case string s:
					writer.WriteStringValue(s);
					break;
				case bool b:
					writer.WriteBooleanValue(b);
					break;
				// Enums are written by name, so Parse reads them back as strings.
				case Enum e:
					writer.WriteStringValue(e.ToString());
					break;
				case float f:
					// Writes the float's own round-trip text, so 0.1f becomes 0.1 rather than the
					// widened 0.10000000149011612. The invariant culture keeps the dot as the
					// decimal separator.
					writer.WriteRawValue(f.ToString("R", CultureInfo.InvariantCulture));
					break;
				case double d:
					writer.WriteRawValue(d.ToString("R", CultureInfo.InvariantCulture));
					break;
				case decimal m:
					writer.WriteNumberValue(m);
					break;
				// Types up to uint are widened to long. ulong is handled separately because values
				// above long.MaxValue would overflow Convert.ToInt64.
				case sbyte or byte or short or ushort or int or uint or long:
					writer.WriteNumberValue(Convert.ToInt64(value));
					break;
				case ulong u:
					writer.WriteNumberValue(u);
					break;
				// Must come before IEnumerable, which dictionaries also satisfy. Strings are
				// caught earlier for the same reason.
				case IDictionary dictionary:
					writer.WriteStartObject();
					foreach (DictionaryEntry entry in dictionary)
					{
						writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
						write(writer, entry.Value);
					}
					writer.WriteEndObject();
					break;
				case IEnumerable items:
					writer.WriteStartArray();
					foreach (var item in items)
						write(writer, item);
					writer.WriteEndArray();
					break;
				// Any other object, such as a plain class instance, throws.
				default:
					throw new ArgumentException("can't format a value of type " + value.GetType());
			}
		}
	}
}
