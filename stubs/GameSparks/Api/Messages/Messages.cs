// Stand-in for the GameSparks SDK's GameSparks.Api.Messages (no GameSparks server here, so no message ever arrives): the listeners and fields the game uses.
using System;
using GameSparks.Core;

namespace GameSparks.Api.Messages
{
	public class GSMessage : GSTypedResponse
	{
		public GSMessage(GSData data) : base(data)
		{
		}
	}

	public class ScriptMessage : GSMessage
	{
		public static Action<ScriptMessage> Listener;

		public ScriptMessage(GSData data) : base(data)
		{
		}

		public GSData Data
		{
			get { return response.GetGSData("data"); }
		}

		public string ExtCode
		{
			get { return response.GetString("extCode"); }
		}
	}

	public class MatchFoundMessage : GSMessage
	{
		public static Action<MatchFoundMessage> Listener;

		public MatchFoundMessage(GSData data) : base(data)
		{
		}
	}
}
