using GameSparks.Core;

public static class GSTypedResponseExtensions
{
	// A request that got no answer in time comes back with the error {"error":"timeout"}
	public static bool IsTimeout(this GSTypedResponse response)
	{
		return response.HasErrors && response.Errors != null && response.Errors.GetString("error") == "timeout";
	}
}
