using UnityEngine;

// The app's memory use, as the memory cleanup reports it.
public static class AppMemory
{
	public static long GetBytesUsed()
	{
		return Profiler.GetTotalAllocatedMemoryLong();
	}
}
