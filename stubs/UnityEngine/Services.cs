// Stand-in for Unity's small engine services (no Unity here): QualitySettings, Handheld, Caching, Profiler (UnityEngine.Profiler as in Unity 5).
namespace UnityEngine
{
	public enum AnisotropicFiltering
	{
		Disable = 0,
		Enable = 1
	}

	public sealed class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}

	public sealed class Handheld
	{
		public static void Vibrate() { }
	}

	public sealed class Caching
	{
		public static bool ready { get { return true; } }
		public static long spaceOccupied { get { return 0; } }
	}

	public sealed class Profiler
	{
		public static bool enabled { get; set; }
		public static string logFile { get; set; }
		public static long GetTotalAllocatedMemoryLong() { return System.GC.GetTotalMemory(false); }
	}
}
