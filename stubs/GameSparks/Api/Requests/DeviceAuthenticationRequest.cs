// Stand-in for the GameSparks SDK's GameSparks.Api.Requests.DeviceAuthenticationRequest (no GameSparks server here): the setters NetworkManager calls.
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
	public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
	{
		public DeviceAuthenticationRequest() : base("DeviceAuthenticationRequest", data => new AuthenticationResponse(data))
		{
		}

		public DeviceAuthenticationRequest SetDeviceId(string deviceId)
		{
			request.AddString("deviceId", deviceId);
			return this;
		}

		public DeviceAuthenticationRequest SetDeviceOS(string deviceOS)
		{
			request.AddString("deviceOS", deviceOS);
			return this;
		}
	}
}
