using System.Collections.Generic;
using UnityEngine;

// Keeps a MemoryUsageTracker per MemoryUsageType, refreshed about once a second while a display is showing them.
[PersistSubPath("Memory Usage Trackers")]
public class MemoryUsageTrackers : PersistentSingleton<MemoryUsageTrackers>
{
	private const float RefreshInterval = 1f;

	private static int DisplayCount;

	private List<MemoryUsageTracker> Trackers;
	private float NextRefresh;

	public Dictionary<MemoryUsageType, KeyValuePair<int, long>> Stats
	{
		get
		{
			var stats = new Dictionary<MemoryUsageType, KeyValuePair<int, long>>();
			foreach (MemoryUsageTracker tracker in Trackers)
			{
				stats[tracker.UsageType] = new KeyValuePair<int, long>(tracker.Count, tracker.Bytes);
			}
			return stats;
		}
	}

	public static void RegisterDisplay()
	{
		DisplayCount++;
	}

	public static void UnregisterDisplay()
	{
		if (DisplayCount > 0)
		{
			DisplayCount--;
		}
	}

	void Awake()
	{
		Trackers = new List<MemoryUsageTracker>
		{
			new MemoryUsageTracker(MemoryUsageType.Texture, typeof(Texture)),
			new MemoryUsageTracker(MemoryUsageType.Mesh, typeof(Mesh)),
			new MemoryUsageTracker(MemoryUsageType.Material, typeof(Material)),
			new MemoryUsageTracker(MemoryUsageType.AnimationClip, typeof(AnimationClip)),
		};
	}

	void Update()
	{
		if (DisplayCount == 0 || Time.realtimeSinceStartup < NextRefresh)
		{
			return;
		}
		NextRefresh = Time.realtimeSinceStartup + RefreshInterval;
		foreach (MemoryUsageTracker tracker in Trackers)
		{
			tracker.Refresh();
		}
	}
}
