using Fabric.Crashlytics;
using UnityEngine;

// Puts the build's identity on crash reports when the game boots.
public static class CrashlyticsLogging
{
	public static void Init()
	{
		Crashlytics.SetKeyValue("Version", Application.version);
	}
}
