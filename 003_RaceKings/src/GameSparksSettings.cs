/// <summary>
/// The game's own GameSparks switches, set from the debug panel and at boot.
/// </summary>
public static class GameSparksSettings
{
	// Ask the server for the debug race events too
	public static bool IncludeDebugEvents;

	// Talk to the preview servers instead of live ones
	public static bool ForcePreviewBuild;
}
