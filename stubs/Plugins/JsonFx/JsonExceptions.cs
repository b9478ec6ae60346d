// Stand-in for the JsonFx plug-in (JsonFx 1.x): the exceptions JsonWriter and JsonReader throw.
// A deserialization failure carries the character index in the JSON text where it happened.
using System;

namespace JsonFx
{
	public class JsonSerializationException : InvalidOperationException
	{
		public JsonSerializationException(string message)
			: base(message)
		{
		}

		public JsonSerializationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}

	public class JsonDeserializationException : JsonSerializationException
	{
		public JsonDeserializationException(string message, int index)
			: base(message)
		{
			Index = index;
		}

		public JsonDeserializationException(string message, Exception innerException, int index)
			: base(message, innerException)
		{
			Index = index;
		}

		/// <summary>Character position in the JSON text where reading failed.</summary>
		public int Index { get; private set; }
	}
}
