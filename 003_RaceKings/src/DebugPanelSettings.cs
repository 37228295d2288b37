/*
 * Stores the debug panel's asset-level configuration: GUI skin, whether a debug button exists and
 * how it is shown, sized and placed, transition speed, indentation and pausing while open.
 */
using UnityEngine;

public class DebugPanelSettings
: ScriptableObject
{
	public GUISkin DebugSkin;
	
	public bool DebugButtonExists = true;

	[InspectorVisibleOn("DebugButtonExists")]
	public bool DebugButtonBeVisible = true;

	[InspectorVisibleOn("DebugButtonExists")]
	public Vector2 ButtonSize = new Vector2(200f, 50f);

	[InspectorVisibleOn("DebugButtonExists")]
	public float XPosition = 0.5f;

	public float TransitionSpeed = 3f;

	[SerializeField]
	public int IndentSize = 20;

	[SerializeField]
	public bool PauseWhenOpen = true;
}
