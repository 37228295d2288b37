using UnityEngine;

/// <summary>
/// Class to hold all the revelant toggles for a specific build stage
/// </summary>
[System.Serializable]
public class BuildToggles
{
	/// <summary>
	/// Defaults for new entries have extras off and development servers and matchmaking bands on.
	/// </summary>
	public bool Include_Debug_Events = false;
	public bool Include_Fake_Leaderboards = false;

	public bool Always_Update_Bundles = false;

	public bool Use_Development_Servers = true;
	public bool Use_Development_Matchmake_Bands = true;
}
