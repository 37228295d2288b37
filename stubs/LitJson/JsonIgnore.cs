// Stand-in for the missing part of the LitJSON library (this fork's attributes): JsonIgnore and JsonInclude.
// Named without the Attribute suffix, as the game looks them up by type (GetAttributes<JsonIgnore>).
using System;

namespace LitJson
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public sealed class JsonIgnore : Attribute
	{
		public JsonIgnoreWhen Usage { get; private set; }

		public JsonIgnore()
		{
			Usage = JsonIgnoreWhen.Serializing | JsonIgnoreWhen.Deserializing;
		}

		public JsonIgnore(JsonIgnoreWhen usage)
		{
			Usage = usage;
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public sealed class JsonInclude : Attribute
	{
	}
}
