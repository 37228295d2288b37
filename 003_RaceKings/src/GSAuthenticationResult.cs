using GameSparks.Api.Responses;

// What NetworkManager.StartOnlineCoroutine() got from logging in to GameSparks.
public class GSAuthenticationResult : WrappedValue<eGameSparksResult>
{
	public AuthenticationResponse AuthenticationResponse { get; private set; }

	public void Set(eGameSparksResult result, AuthenticationResponse response)
	{
		Set(result);
		AuthenticationResponse = response;
	}
}
