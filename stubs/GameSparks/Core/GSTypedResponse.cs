// Stand-in for the GameSparks SDK's GameSparks.Core.GSTypedResponse (no GameSparks here): a response read from its GSData.
using System.Collections.Generic;

namespace GameSparks.Core
{
	public class GSTypedResponse
	{
		protected readonly GSData response;

		public GSTypedResponse(GSData response)
		{
			this.response = response ?? new GSData();
		}

		public GSData BaseData
		{
			get { return response; }
		}

		public IDictionary<string, object> JSONData
		{
			get { return response.BaseData; }
		}

		public string JSONString
		{
			get { return response.JSON; }
		}

		public bool HasErrors
		{
			get { return response.ContainsKey("error"); }
		}

		public GSData Errors
		{
			get { return response.GetGSData("error"); }
		}

		public GSData ScriptData
		{
			get { return response.GetGSData("scriptData"); }
		}
	}
}
