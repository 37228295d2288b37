using GameSparks.Api.Responses;

/// <summary>
/// What logging in to GameSparks came to, with the server's authentication response (its ScriptData holds the player's start-up data).
/// </summary>
public class GSAuthenticationResult : WrappedValue<eGameSparksResult>
{
	public AuthenticationResponse AuthenticationResponse;
}
