/*
 * Keeps the debug panel's display options as public static fields, loaded from a LocalSettings
 * store in the static constructor and written back and saved when the panel section closes. Under
 * DebuggableClass's EditAllPublicFields rule each public field becomes an editable entry, the
 * private store is not listed, and PanelSize appears read-only through its DebugView attribute.
 * Each value is stored under its field's nameof, so renaming a field orphans its saved value.
 */
using System;

[DebuggableClass(DebugPanelFlags.StaticOnly | DebugPanelFlags.EditAllPublicFields)]
public static class DebugPanelOptions
{
	static LocalSettings Settings;

	[UnityEngine.Range(min: 0.1f, max: 1f)]
	public static float Opacity;

	[UnityEngine.Header("Pinned Area")]
	public static bool ShowBackground;

	[UnityEngine.Range(min: 512, max: 2048)]
	[UnityEngine.Delayed]
	public static int WidthLimit;

	[UnityEngine.Range(min: 0f, max: 1f)]
	[UnityEngine.Delayed]
	public static float HorizontalPosition;

	[UnityEngine.Range(min: 250, max: 1536)]
	[UnityEngine.Delayed]
	public static int HeightLimit;

	[UnityEngine.Range(min: 0f, max: 1f)]
	[UnityEngine.Delayed]
	public static float VerticalPosition;

	public static HorizontalAlignment HorizontalAlignment;
	public static VerticalAlignment VerticalAlignment;

	/// <summary>
	/// Defaults apply when nothing is stored: full opacity, no background, width and height limits
	/// at their range maxima, and vertical position centred at 0.5.
	/// </summary>
	static DebugPanelOptions() {
		if (Settings == null) {
			Settings = new LocalSettings(nameof(DebugPanelOptions));
		}
		Opacity = Settings.GetFloat(nameof(Opacity), 1f);
		ShowBackground = Settings.GetBool(nameof(ShowBackground), false);
		WidthLimit = Settings.GetInt(nameof(WidthLimit), 2048);
		HorizontalPosition = Settings.GetFloat(nameof(HorizontalPosition), 0f);
		HorizontalAlignment = Settings.GetEnum<HorizontalAlignment>(nameof(HorizontalAlignment));
		HeightLimit = Settings.GetInt(nameof(HeightLimit), 1536);
		VerticalPosition = Settings.GetFloat(nameof(VerticalPosition), 0.5f);
		VerticalAlignment = Settings.GetEnum<VerticalAlignment>(nameof(VerticalAlignment));
	}

	static DebugPanel Panel => SingletonBehaviour<DebugPanel>.Instance;

	[DebugView]
	public static string PanelSize => "{0} x {1}".Args(Panel.ScreenWidth, Panel.ScreenHeight);

	[DebugPanelSectionClose]
	static void Close() {
		Settings.SetFloat(nameof(Opacity), Opacity);
		Settings.SetBool(nameof(ShowBackground), ShowBackground);
		Settings.SetInt(nameof(WidthLimit), WidthLimit);
		Settings.SetFloat(nameof(HorizontalPosition), HorizontalPosition);
		Settings.SetEnum(nameof(HorizontalAlignment), HorizontalAlignment);
		Settings.SetInt(nameof(HeightLimit), HeightLimit);
		Settings.SetFloat(nameof(VerticalPosition), VerticalPosition);
		Settings.SetEnum(nameof(VerticalAlignment), VerticalAlignment);
		Settings.Save();
	}
}
