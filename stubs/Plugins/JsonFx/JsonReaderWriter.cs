// Stand-in for the JsonFx plug-in (JsonFx 1.x): JsonReader.Deserialize<T> and JsonWriter.Serialize,
// handing the work to Newtonsoft.Json. As JsonFx does, it reads and writes public instance fields
// and public properties with both a getter and a setter, names members by [JsonName], writes enums
// by name (reading names or numbers), and reads untyped values (object, Hashtable items) as plain
// .NET values: Dictionary<string, object>, object[], string, bool, int/long/double, null (a
// Hashtable gets its entries the same way).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace JsonFx
{
	public static class JsonReader
	{
		public static T Deserialize<T>(string value)
		{
			try
			{
				return JsonConvert.DeserializeObject<T>(value, JsonFxSettings.Settings);
			}
			catch (JsonReaderException e)
			{
				throw new JsonDeserializationException(e.Message, e, JsonFxSettings.IndexOf(value, e.LineNumber, e.LinePosition));
			}
			catch (Newtonsoft.Json.JsonSerializationException e)
			{
				throw new JsonDeserializationException(e.Message, e, JsonFxSettings.IndexOf(value, e.LineNumber, e.LinePosition));
			}
		}
	}

	public static class JsonWriter
	{
		public static string Serialize(object value)
		{
			try
			{
				return JsonConvert.SerializeObject(value, JsonFxSettings.Settings);
			}
			catch (JsonException e)
			{
				throw new JsonSerializationException(e.Message, e);
			}
		}
	}

	internal static class JsonFxSettings
	{
		internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			ContractResolver = new JsonFxContractResolver(),
			Converters = { new StringEnumConverter(), new PlainObjectConverter() },
			MissingMemberHandling = MissingMemberHandling.Ignore,
			DateParseHandling = DateParseHandling.None,
		};

		/// <summary>Turns Newtonsoft's 1-based line and position into a character index.</summary>
		internal static int IndexOf(string text, int line, int position)
		{
			if (text == null || line <= 0)
			{
				return 0;
			}
			int index = 0;
			for (int i = 1; i < line && index < text.Length; i++)
			{
				int next = text.IndexOf('\n', index);
				if (next < 0)
				{
					break;
				}
				index = next + 1;
			}
			return Math.Min(index + Math.Max(position - 1, 0), text.Length);
		}
	}

	internal class JsonFxContractResolver : DefaultContractResolver
	{
		protected override List<MemberInfo> GetSerializableMembers(Type objectType)
		{
			var members = new List<MemberInfo>();
			foreach (MemberInfo member in objectType.GetMembers(BindingFlags.Public | BindingFlags.Instance))
			{
				if (member is FieldInfo)
				{
					members.Add(member);
				}
				else if (member is PropertyInfo property && property.CanRead && property.CanWrite
					&& property.GetIndexParameters().Length == 0)
				{
					members.Add(member);
				}
			}
			return members;
		}

		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty property = base.CreateProperty(member, memberSerialization);
			JsonNameAttribute name = member.GetCustomAttribute<JsonNameAttribute>(true);
			if (name != null && !string.IsNullOrEmpty(name.Name))
			{
				property.PropertyName = name.Name;
			}
			property.Readable = true;
			property.Writable = !(member is FieldInfo field && (field.IsInitOnly || field.IsLiteral));
			property.Ignored = member is FieldInfo literal && literal.IsLiteral;
			return property;
		}
	}

	/// <summary>Reads JSON into untyped slots as plain .NET values, as JsonFx does.</summary>
	internal class PlainObjectConverter : JsonConverter
	{
		public override bool CanWrite
		{
			get { return false; }
		}

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(object) || objectType == typeof(Hashtable);
		}

		public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			object value = ReadValue(reader);
			if (objectType == typeof(Hashtable) && value is Dictionary<string, object>)
			{
				return new Hashtable((Dictionary<string, object>)value);
			}
			return value;
		}

		public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		private static object ReadValue(Newtonsoft.Json.JsonReader reader)
		{
			while (reader.TokenType == JsonToken.Comment)
			{
				reader.Read();
			}
			switch (reader.TokenType)
			{
				case JsonToken.StartObject:
				{
					var result = new Dictionary<string, object>();
					while (reader.Read() && reader.TokenType != JsonToken.EndObject)
					{
						if (reader.TokenType == JsonToken.Comment)
						{
							continue;
						}
						string key = (string)reader.Value;
						reader.Read();
						result[key] = ReadValue(reader);
					}
					return result;
				}
				case JsonToken.StartArray:
				{
					var result = new List<object>();
					while (reader.Read() && reader.TokenType != JsonToken.EndArray)
					{
						if (reader.TokenType == JsonToken.Comment)
						{
							continue;
						}
						result.Add(ReadValue(reader));
					}
					return result.ToArray();
				}
				case JsonToken.Integer:
				{
					if (reader.Value is long l && l >= int.MinValue && l <= int.MaxValue)
					{
						return (int)l;
					}
					return reader.Value;
				}
				case JsonToken.Null:
				case JsonToken.Undefined:
					return null;
				default:
					return reader.Value;
			}
		}
	}
}
