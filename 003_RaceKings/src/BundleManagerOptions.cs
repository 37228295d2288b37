/*
 * Holds one persisted startup-debug toggle in the "BundleManager" local settings, editable from
 * the debug panel.
 */
using BytesConverter;

using UnityEngine;
using UnityEngine.UI;

[DebuggableClass(DebugPanelFlags.StaticOnly)]
public static class BundleManagerOptions
{
    // Persistent fields
    static LocalSettings Settings = new LocalSettings("BundleManager");

    // Properties
    [DebugEdit]
    public static bool ShowStartupDebug
    {
        // Reads true when no value has been saved under this key yet.
        get { return Settings.GetBool("ShowStartupDebug", true); }
        private set { Settings.SetBool("ShowStartupDebug", value); }
    }
}
