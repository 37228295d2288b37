using Fabric.Crashlytics;

// The player's level attached to crash reports.
public static class CrashlyticsUserData
{
	public static void UpdateLevel()
	{
		Crashlytics.SetKeyValue("Level", ProfileManager.PlayerProfile.Level.ToString());
	}
}
