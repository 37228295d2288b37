// Stand-in for the GameSparks SDK's GameSparks.Api.Requests (no GameSparks server here): the requests the game sends, as JSON data; only the setters the game calls.
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
	public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
	{
		public LogEventRequest() : base("LogEventRequest", data => new LogEventResponse(data))
		{
		}

		public LogEventRequest SetEventKey(string eventKey)
		{
			request.AddString("eventKey", eventKey);
			return this;
		}

		public LogEventRequest SetEventAttribute(string key, string value)
		{
			request.AddString(key, value);
			return this;
		}

		public LogEventRequest SetEventAttribute(string key, long value)
		{
			request.AddNumber(key, value);
			return this;
		}

		public LogEventRequest SetEventAttribute(string key, double value)
		{
			request.AddNumber(key, value);
			return this;
		}

		public LogEventRequest SetEventAttribute(string key, GSData value)
		{
			request.AddObject(key, value);
			return this;
		}

		public LogEventRequest SetEventAttribute(string key, object value)
		{
			request.BaseData[key] = value;
			return this;
		}
	}

	public class ListVirtualGoodsRequest : GSTypedRequest<ListVirtualGoodsRequest, ListVirtualGoodsResponse>
	{
		public ListVirtualGoodsRequest() : base("ListVirtualGoodsRequest", data => new ListVirtualGoodsResponse(data))
		{
		}
	}

	public class GetDownloadableRequest : GSTypedRequest<GetDownloadableRequest, GetDownloadableResponse>
	{
		public GetDownloadableRequest() : base("GetDownloadableRequest", data => new GetDownloadableResponse(data))
		{
		}

		public GetDownloadableRequest SetShortCode(string shortCode)
		{
			request.AddString("shortCode", shortCode);
			return this;
		}
	}

	public class MatchDetailsRequest : GSTypedRequest<MatchDetailsRequest, MatchDetailsResponse>
	{
		public MatchDetailsRequest() : base("MatchDetailsRequest", data => new MatchDetailsResponse(data))
		{
		}

		public MatchDetailsRequest SetMatchId(string matchId)
		{
			request.AddString("matchId", matchId);
			return this;
		}
	}

	public class ChangeUserDetailsRequest : GSTypedRequest<ChangeUserDetailsRequest, ChangeUserDetailsResponse>
	{
		public ChangeUserDetailsRequest() : base("ChangeUserDetailsRequest", data => new ChangeUserDetailsResponse(data))
		{
		}

		public ChangeUserDetailsRequest SetDisplayName(string displayName)
		{
			request.AddString("displayName", displayName);
			return this;
		}
	}
}
