/*
 * Shows the server clock's offset and current server time as two orange text lines, for testing.
 * Awake builds the vertical layout, the two text children and their shadows on this object's
 * RectTransform. Update then rewrites both texts every frame. The offset, read in seconds, is
 * converted to a TimeSpan for display, and the time uses the "u" format specifier.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays ServerClock information, for testing.
/// </summary>
public class ServerTimeDebug : MonoBehaviour
{
    private const int TextSize = 24;
    private static readonly Color TextColour = new Color(1, 0.667f, 0.333f);

    private Text Offset;
    private Text Time;

    private void Awake()
    {
        var panel = transform as RectTransform;
        panel.AddVerticalGroup(TextAnchor.LowerCenter);
        Offset = panel.AddChild("Offset").AddText(TextSize, TextColour, TextAnchor.MiddleCenter);
        Time = panel.AddChild("Time").AddText(TextSize, TextColour, TextAnchor.MiddleCenter);
        panel.AddTextShadows(new Vector2(2, -2));
    }

    private void Update()
    {
        TimeSpan tweak = TimeSpan.FromSeconds(ServerClock.ServerTimeOffset);
        Offset.text = "Server offset: {0}".Args(tweak.Format(true));
        Time.text = "Server time: {0:u}".Args(ServerClock.ServerTime);
    }
}
