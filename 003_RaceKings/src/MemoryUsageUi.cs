/*
 * Shows per-type memory statistics from the MemoryUsageTrackers singleton as three Text columns
 * rebuilt every frame, with the managed heap size added as a final row. ShowObjectUsage registers
 * or unregisters with MemoryUsageTrackers only when the state changes. OnEnable and OnDisable
 * repeat that registration while the display is switched on.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MemoryUsageUi : MonoBehaviour
{
	[SerializeField] Color HeadingColour = Color.yellow;

	[SerializeField] Text TypeColumn;
	[SerializeField] Text CountColumn;
	[SerializeField] Text SizeColumn;

	bool ShowUsage;

	/*==========================================================================*
	 * Call to turn the display on or off
	 *==========================================================================*/
	public void ShowObjectUsage (bool enabled)
	{
		// Ignoring a repeated call with the same value stops a second register or unregister.
		if (enabled != ShowUsage) {
			if (enabled) {
				MemoryUsageTrackers.RegisterDisplay();
			} else {
				MemoryUsageTrackers.UnregisterDisplay();
			}
			ShowUsage = enabled;
		}
	}

	/*==========================================================================*
	 * Called by Unity when the game object is activated
	 *==========================================================================*/
	void OnEnable ()
	{
		if (ShowUsage) {
			MemoryUsageTrackers.RegisterDisplay();
		}
	}

	/*==========================================================================*
	 * Called by Unity when the game object is deactivated
	 *==========================================================================*/
	void OnDisable ()
	{
		if (ShowUsage) {
			MemoryUsageTrackers.UnregisterDisplay();
		}
	}

	/*==========================================================================*
	 * Refresh the columns
	 *==========================================================================*/
	void Update ()
	{
		// Each column starts with a coloured heading, so the three Text fields line up row by row
		// once joined with newlines.
		List<string> typeColumn = new List<string>{ StringExtensions.RichText("Type", HeadingColour) };
		List<string> sizeColumn = new List<string>{ StringExtensions.RichText("Count", HeadingColour) };
		List<string> worldColumn = new List<string>{ StringExtensions.RichText("MiB", HeadingColour) };

		// Stats pairs each type with a count and a byte total.
		foreach (KeyValuePair<MemoryUsageType, KeyValuePair<int, long>> data in SingletonBehaviour<MemoryUsageTrackers>.Instance.Stats) {
			typeColumn.Add(data.Key.ToString());
			KeyValuePair<int, long> value = data.Value;
			sizeColumn.Add(value.Key.ToString("N0"));
			// Bytes to MiB by dividing by 1048576 (1024*1024). For example, 3145728 bytes shows as
			// 3.00.
			worldColumn.Add((value.Value / 1048576.0f).ToString("N2"));
		}

		// Add Mono memory so we can see the managed code as a comparison
		float mono = System.GC.GetTotalMemory(false) / 1048576.0f;
		// The Mono row has no count, so the count column ends one line before the others.
		typeColumn.Add("<Mono>");
		worldColumn.Add(mono.ToString("N2"));

		TypeColumn.text = string.Join("\n", typeColumn.ToArray());
		CountColumn.text = string.Join("\n", sizeColumn.ToArray());
		SizeColumn.text = string.Join("\n", worldColumn.ToArray());
	}
}
