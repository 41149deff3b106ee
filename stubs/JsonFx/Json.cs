// Stand-in for the JsonFx.Json library: JsonWriter.Serialize / JsonReader.Deserialize<T> of the
// game's plain classes (public fields, enums, arrays, as ChatDefinition). System.Text.Json does the
// work: public fields included, enums written by name and read by name or number.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JsonFx.Json
{
	static class JsonFxOptions
	{
		public static readonly JsonSerializerOptions Options = new JsonSerializerOptions
		{
			IncludeFields = true,
			Converters = { new JsonStringEnumConverter() },
		};
	}

	public class JsonWriter
	{
		public static string Serialize(object value)
		{
			return JsonSerializer.Serialize(value, value == null ? typeof(object) : value.GetType(), JsonFxOptions.Options);
		}
	}

	public class JsonReader
	{
		public static T Deserialize<T>(string value)
		{
			return JsonSerializer.Deserialize<T>(value, JsonFxOptions.Options);
		}
	}
}
