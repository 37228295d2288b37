using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// Facts about this build.  (Unity builds wrote these in at build time; here they are read off the built assembly and machine.)
public static class BuildInfo
{
	public static readonly DateTime Timestamp = File.GetLastWriteTimeUtc(typeof(BuildInfo).Assembly.Location);
	public static readonly DateTime BundleManifestTimestamp = Timestamp;
	public static readonly string User = Environment.UserName;
	public static readonly string Host = Environment.MachineName;
	public static readonly List<string> PlatformDefines = new List<string> { Application.platform.ToString() };
	public static readonly List<string> CustomDefines = new List<string>();
}

// The game's build configuration.
public static class GameConfig
{
	// This build has the first-time user experience (onboarding) in it.
	public const bool ContainsFtue = true;

	public static string BundleId
	{
		get { return Application.identifier; }
	}

	// One line for the splash screen: which game and version this is.
	public static string GetString()
	{
		return string.Format("{0} {1}", BundleId, Application.version);
	}
}
