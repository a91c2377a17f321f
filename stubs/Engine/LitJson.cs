// Stand-in for LitJson: a parsed JSON value (JsonData) and JsonMapper.ToObject, built on System.Text.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace LitJson
{
	public enum JsonType { None, Object, Array, String, Int, Long, Double, Boolean }

	public class JsonData
	{
		private JsonType type;
		private Dictionary<string, JsonData> objectValues;
		private List<JsonData> arrayValues;
		private string stringValue;
		private long longValue;
		private double doubleValue;
		private bool boolValue;

		public JsonType GetJsonType() { return type; }
		public bool IsObject { get { return type == JsonType.Object; } }
		public bool IsArray { get { return type == JsonType.Array; } }
		public bool IsString { get { return type == JsonType.String; } }
		public bool IsInt { get { return type == JsonType.Int; } }
		public bool IsLong { get { return type == JsonType.Long; } }
		public bool IsDouble { get { return type == JsonType.Double; } }
		public bool IsBoolean { get { return type == JsonType.Boolean; } }

		public int Count
		{
			get
			{
				if (IsArray) return arrayValues.Count;
				if (IsObject) return objectValues.Count;
				throw new InvalidOperationException("Instance of JsonData is not a collection");
			}
		}

		public ICollection<string> Keys
		{
			get
			{
				if (!IsObject) throw new InvalidOperationException("Instance of JsonData is not a dictionary");
				return objectValues.Keys;
			}
		}

		public bool ContainsKey(string key)
		{
			return IsObject && objectValues.ContainsKey(key);
		}

		// A missing key reads as null, so `data["x"] != null` tells whether the server sent it.
		public JsonData this[string key]
		{
			// LitJson's own indexer throws KeyNotFoundException for a missing key.
			get
			{
				if (!IsObject) throw new InvalidOperationException("Instance of JsonData is not a dictionary");
				JsonData value;
				return objectValues.TryGetValue(key, out value) ? value : null;
			}
		}

		public JsonData this[int index]
		{
			get
			{
				if (!IsArray) throw new InvalidOperationException("Instance of JsonData is not a list");
				return arrayValues[index];
			}
		}

		/// <summary>
		/// Any type gives its ToString text here (a number its digits, an object a fixed label),
		/// while LitJson's cast throws InvalidCastException unless the value is a string.
		/// </summary>
		public static explicit operator string(JsonData data)
		{
			return data.ToString();
		}

		/// <summary>
		/// Also accepts whole doubles, integer strings and booleans, while LitJson's cast throws
		/// InvalidCastException for anything but a JSON integer.
		/// </summary>
		public static explicit operator long(JsonData data)
		{
			switch (data.type)
			{
				case JsonType.Int:
				case JsonType.Long:
					return data.longValue;
				case JsonType.Double:
					if (data.doubleValue == Math.Floor(data.doubleValue)) return (long)data.doubleValue;
					break;
				case JsonType.String:
					long parsed;
					if (long.TryParse(data.stringValue.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed)) return parsed;
					break;
				case JsonType.Boolean:
					return data.boolValue ? 1 : 0;
			}
			throw new InvalidCastException("Instance of JsonData doesn't hold an int: " + data.ToJson());
		}

		public static explicit operator int(JsonData data)
		{
			return checked((int)(long)data);
		}

		/// <summary>
		/// Also accepts integers and numeric strings, while LitJson's cast throws
		/// InvalidCastException unless the number was read as a double.
		/// </summary>
		public static explicit operator double(JsonData data)
		{
			switch (data.type)
			{
				case JsonType.Int:
				case JsonType.Long:
					return data.longValue;
				case JsonType.Double:
					return data.doubleValue;
				case JsonType.String:
					double parsed;
					if (double.TryParse(data.stringValue.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out parsed)) return parsed;
					break;
			}
			throw new InvalidCastException("Instance of JsonData doesn't hold a double: " + data.ToJson());
		}

		/// <summary>
		/// Also accepts integers (nonzero is true) and the strings 1, 0, true and false, while
		/// LitJson's cast throws InvalidCastException for anything but a JSON boolean.
		/// </summary>
		public static explicit operator bool(JsonData data)
		{
			switch (data.type)
			{
				case JsonType.Boolean:
					return data.boolValue;
				case JsonType.Int:
				case JsonType.Long:
					return data.longValue != 0;
				case JsonType.String:
					string s = data.stringValue.Trim();
					if (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
					if (s == "0" || s.Equals("false", StringComparison.OrdinalIgnoreCase)) return false;
					break;
			}
			throw new InvalidCastException("Instance of JsonData doesn't hold a boolean: " + data.ToJson());
		}

		public override string ToString()
		{
			switch (type)
			{
				case JsonType.String: return stringValue;
				case JsonType.Int:
				case JsonType.Long: return longValue.ToString(CultureInfo.InvariantCulture);
				case JsonType.Double: return doubleValue.ToString("R", CultureInfo.InvariantCulture);
				case JsonType.Boolean: return boolValue.ToString();
				case JsonType.Object: return "JsonData object";
				case JsonType.Array: return "JsonData array";
			}
			return "Uninitialized JsonData";
		}

		public string ToJson()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
				{
					WriteTo(this, writer);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		private static void WriteTo(JsonData data, Utf8JsonWriter writer)
		{
			if (data == null)
			{
				writer.WriteNullValue();
				return;
			}
			switch (data.type)
			{
				case JsonType.Object:
					writer.WriteStartObject();
					foreach (KeyValuePair<string, JsonData> pair in data.objectValues)
					{
						writer.WritePropertyName(pair.Key);
						WriteTo(pair.Value, writer);
					}
					writer.WriteEndObject();
					break;
				case JsonType.Array:
					writer.WriteStartArray();
					foreach (JsonData item in data.arrayValues) WriteTo(item, writer);
					writer.WriteEndArray();
					break;
				case JsonType.String: writer.WriteStringValue(data.stringValue); break;
				case JsonType.Int:
				case JsonType.Long: writer.WriteNumberValue(data.longValue); break;
				case JsonType.Double: writer.WriteNumberValue(data.doubleValue); break;
				case JsonType.Boolean: writer.WriteBooleanValue(data.boolValue); break;
				default: writer.WriteNullValue(); break;
			}
		}

		// Builds a JsonData tree from a parsed element; a JSON null becomes a null reference, as in LitJson.
		internal static JsonData FromElement(JsonElement element)
		{
			JsonData data = new JsonData();
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					data.type = JsonType.Object;
					data.objectValues = new Dictionary<string, JsonData>();
					foreach (JsonProperty property in element.EnumerateObject())
					{
						data.objectValues[property.Name] = FromElement(property.Value);
					}
					break;
				case JsonValueKind.Array:
					data.type = JsonType.Array;
					data.arrayValues = new List<JsonData>();
					foreach (JsonElement item in element.EnumerateArray()) data.arrayValues.Add(FromElement(item));
					break;
				case JsonValueKind.String:
					data.type = JsonType.String;
					data.stringValue = element.GetString();
					break;
				case JsonValueKind.Number:
					long l;
					if (element.TryGetInt64(out l))
					{
						data.type = (l >= int.MinValue && l <= int.MaxValue) ? JsonType.Int : JsonType.Long;
						data.longValue = l;
					}
					else
					{
						data.type = JsonType.Double;
						data.doubleValue = element.GetDouble();
					}
					break;
				case JsonValueKind.True:
				case JsonValueKind.False:
					data.type = JsonType.Boolean;
					data.boolValue = element.GetBoolean();
					break;
				default:
					return null;
			}
			return data;
		}
	}

	public class JsonException : Exception
	{
		public JsonException(string message, Exception inner) : base(message, inner) { }
	}

	public static class JsonMapper
	{
		public static JsonData ToObject(string json)
		{
			try
			{
				using (JsonDocument document = JsonDocument.Parse(json))
				{
					return JsonData.FromElement(document.RootElement);
				}
			}
			catch (System.Text.Json.JsonException e)
			{
				throw new JsonException("Invalid JSON text: " + e.Message, e);
			}
		}
	}
}
