// Stand-in for the Procurios.Public.JSON library: the game's request/response and save format.
// Objects decode to Hashtable, arrays to ArrayList, numbers to float (the callers cast them with
// (float) and (int)(float)), true/false to bool, null to null. Parsing and string escaping are done
// by System.Text.Json; this file only maps its values to and from the collections the game uses.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Procurios.Public
{
	public class JSON
	{
		public static object JsonDecode(string json)
		{
			bool success = true;
			return JsonDecode(json, ref success);
		}

		// On malformed text success is false and the result is null.
		public static object JsonDecode(string json, ref bool success)
		{
			success = false;
			if (json == null)
				return null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
				{
					object value = FromElement(doc.RootElement);
					success = true;
					return value;
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		// The callers pass false as the second argument or leave it out; the text is written compact.
		// Returns null when the value cannot be written (a NaN or infinite number).
		public static string JsonEncode(object json, bool flag = false)
		{
			try
			{
				using (MemoryStream stream = new MemoryStream())
				{
					using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
					{
						Write(writer, json);
					}
					return System.Text.Encoding.UTF8.GetString(stream.ToArray());
				}
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		static object FromElement(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Hashtable table = new Hashtable();
					foreach (JsonProperty p in e.EnumerateObject())
						table[p.Name] = FromElement(p.Value);
					return table;
				case JsonValueKind.Array:
					ArrayList list = new ArrayList();
					foreach (JsonElement item in e.EnumerateArray())
						list.Add(FromElement(item));
					return list;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					return float.Parse(e.GetRawText(), NumberStyles.Float, CultureInfo.InvariantCulture);
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		static void Write(Utf8JsonWriter w, object value)
		{
			switch (value)
			{
				case null: w.WriteNullValue(); break;
				case string s: w.WriteStringValue(s); break;
				case bool b: w.WriteBooleanValue(b); break;
				case char c: w.WriteStringValue(c.ToString()); break;
				case float f: w.WriteNumberValue(f); break;
				case double d: w.WriteNumberValue(d); break;
				case decimal m: w.WriteNumberValue(m); break;
				case int i: w.WriteNumberValue(i); break;
				case long l: w.WriteNumberValue(l); break;
				case short i: w.WriteNumberValue(i); break;
				case byte i: w.WriteNumberValue(i); break;
				case sbyte i: w.WriteNumberValue(i); break;
				case ushort i: w.WriteNumberValue(i); break;
				case uint i: w.WriteNumberValue(i); break;
				case ulong i: w.WriteNumberValue(i); break;
				case IDictionary dict:
					w.WriteStartObject();
					foreach (DictionaryEntry entry in dict)
					{
						w.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
						Write(w, entry.Value);
					}
					w.WriteEndObject();
					break;
				case IEnumerable items:
					w.WriteStartArray();
					foreach (object item in items)
						Write(w, item);
					w.WriteEndArray();
					break;
				default: w.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture)); break;
			}
		}
	}
}
