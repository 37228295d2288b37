// Stand-in for the GameSparks SDK's GameSparks.Core.GSRequestData (no GameSparks here): GSData that the game fills in, only the members the game calls.
using System.Collections.Generic;

namespace GameSparks.Core
{
	public class GSRequestData : GSData
	{
		public GSRequestData()
		{
		}

		public GSRequestData(string json) : base(GSJson.From(json) as IDictionary<string, object>)
		{
		}

		public GSRequestData AddString(string key, string value)
		{
			_data[key] = value;
			return this;
		}

		public GSRequestData AddNumber(string key, long value)
		{
			_data[key] = value;
			return this;
		}

		public GSRequestData AddNumber(string key, double value)
		{
			_data[key] = value;
			return this;
		}

		public GSRequestData AddObject(string key, GSData value)
		{
			_data[key] = value;
			return this;
		}

		public GSRequestData AddObjectList(string key, List<GSData> value)
		{
			_data[key] = value;
			return this;
		}
	}
}
