// Stand-in for the missing part of the LitJSON library: IJsonWrapper, the interface of JSON values (JsonData).
using System.Collections;

namespace LitJson
{
	public interface IJsonWrapper : IList, IDictionary
	{
		bool IsArray { get; }
		bool IsObject { get; }

		string ToJson();
		void ToJson(JsonWriter writer);
	}
}
