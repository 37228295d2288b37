// Stand-in for the missing part of the LitJSON library: JsonException, thrown for bad JSON text or mapping.
using System;

namespace LitJson
{
	public class JsonException : Exception
	{
		public JsonException(string message) : base(message)
		{
		}

		public JsonException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
