// Remix 3.0 model selection for events; this build has no remix event data, so it is off.
public static class RemixModelSelection
{
	public static bool GetIsRemixModelSelectionEnabled()
	{
		return false;
	}
}
