// Stand-in for the JsonFx plug-in (JsonFx 1.x, namespace JsonFx): [JsonName] gives a field,
// property or enum value the name it has in JSON text. Read by JsonFxContractResolver.
using System;

namespace JsonFx
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Enum, AllowMultiple = false)]
	public class JsonNameAttribute : Attribute
	{
		public JsonNameAttribute()
		{
		}

		public JsonNameAttribute(string jsonName)
		{
			Name = jsonName;
		}

		public string Name { get; set; }
	}
}
