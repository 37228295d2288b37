// Stand-in for Unity's small engine services (no Unity here): QualitySettings, Handheld, Caching, Profiler (UnityEngine.Profiler as in Unity 5).
namespace UnityEngine
{
	public enum AnisotropicFiltering
	{
		Disable = 0,
		Enable = 1,
		ForceEnable = 2
	}

	public sealed class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
		public static int antiAliasing { get; set; }
		public static AnisotropicFiltering anisotropicFiltering { get; set; }
		public static int masterTextureLimit { get; set; }
		public static int pixelLightCount { get; set; }
		public static float shadowDistance { get; set; }
		public static float lodBias { get; set; } = 1f;
		public static int maximumLODLevel { get; set; }
		public static string[] names { get { return new[] { "Default" }; } }
		public static int GetQualityLevel() { return 0; }
		public static void SetQualityLevel(int index) { }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { }
	}

	public sealed class Handheld
	{
		public static void Vibrate() { }
		public static bool use32BitDisplayBuffer { get; set; }
	}

	public sealed class Caching
	{
		public static bool ready { get { return true; } }
		public static long spaceOccupied { get { return 0; } }
		public static long spaceFree { get { return long.MaxValue; } }
		public static long maximumAvailableDiskSpace { get; set; } = long.MaxValue;
		public static bool compressionEnabled { get; set; }
		public static bool ClearCache() { return true; }
	}

	public sealed class Profiler
	{
		public static bool enabled { get; set; }
		public static string logFile { get; set; }
		public static bool enableBinaryLog { get; set; }
		public static bool supported { get { return false; } }
		public static void BeginSample(string name) { }
		public static void BeginSample(string name, Object targetObject) { }
		public static void EndSample() { }
		public static long GetTotalAllocatedMemoryLong() { return System.GC.GetTotalMemory(false); }
		public static long GetMonoUsedSizeLong() { return System.GC.GetTotalMemory(false); }
	}
}
