// Stand-in for the GameSparks SDK's GameSparks.Api.Responses (no GameSparks server here): responses read from their GSData; only the members the game calls.
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
	public class LogEventResponse : GSTypedResponse
	{
		public LogEventResponse(GSData data) : base(data)
		{
		}
	}

	public class AuthenticationResponse : GSTypedResponse
	{
		public AuthenticationResponse(GSData data) : base(data)
		{
		}

		public string UserId
		{
			get { return response.GetString("userId"); }
		}
	}

	public class ChangeUserDetailsResponse : GSTypedResponse
	{
		public ChangeUserDetailsResponse(GSData data) : base(data)
		{
		}
	}

	public class BuyVirtualGoodResponse : GSTypedResponse
	{
		public BuyVirtualGoodResponse(GSData data) : base(data)
		{
		}

		public long? Currency1Added
		{
			get { return response.GetLong("currency1Added"); }
		}

		public long? Currency2Added
		{
			get { return response.GetLong("currency2Added"); }
		}
	}

	public class GetDownloadableResponse : GSTypedResponse
	{
		public GetDownloadableResponse(GSData data) : base(data)
		{
		}

		public string Url
		{
			get { return response.GetString("url"); }
		}
	}

	public class MatchDetailsResponse : GSTypedResponse
	{
		public MatchDetailsResponse(GSData data) : base(data)
		{
		}

		public string AccessToken
		{
			get { return response.GetString("accessToken"); }
		}

		public string Host
		{
			get { return response.GetString("host"); }
		}

		public long? Port
		{
			get { return response.GetLong("port"); }
		}

		public long? PeerId
		{
			get { return response.GetLong("peerId"); }
		}
	}

	public class ListVirtualGoodsResponse : GSTypedResponse
	{
		public ListVirtualGoodsResponse(GSData data) : base(data)
		{
		}

		public List<_VirtualGood> VirtualGoods
		{
			get
			{
				var result = new List<_VirtualGood>();
				var list = response.GetGSDataList("virtualGoods");
				if (list != null)
				{
					foreach (var item in list)
					{
						result.Add(new _VirtualGood(item));
					}
				}
				return result;
			}
		}

		public class _VirtualGood
		{
			readonly GSData data;

			public _VirtualGood(GSData data)
			{
				this.data = data ?? new GSData();
			}

			public string Description
			{
				get { return data.GetString("description"); }
			}

			public string IosAppStoreProductId
			{
				get { return data.GetString("iosAppStoreProductId"); }
			}

			public long? Currency1Cost
			{
				get { return data.GetLong("currency1Cost"); }
			}

			public long? Currency2Cost
			{
				get { return data.GetLong("currency2Cost"); }
			}
		}
	}
}
