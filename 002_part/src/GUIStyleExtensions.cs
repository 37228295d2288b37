/*
 * Fluent helpers that derive GUIStyle variants for IMGUI drawing. Each builder makes a new style
 * from the original through the GUIStyle copy constructor and changes one setting, so chained
 * calls leave the source style object itself alone. Colourise alone caches its results in a shared
 * dictionary, and the Strip family zeroes padding and margin sides through a private RectOffset
 * helper.
 */
using System.Collections.Generic;
using UnityEngine;

public static class GUIStyleExtensions
{
    /// <summary>
    /// Cache for Colourise, keyed by the source style and colour pair; nothing here removes
    /// entries, so it keeps one style per distinct pair requested.
    /// </summary>
    public static Dictionary<KeyValuePair<GUIStyle, Color>, GUIStyle> ColouredStyles = new Dictionary<KeyValuePair<GUIStyle, Color>, GUIStyle>(); 
    
    public static GUIStyle Align(this GUIStyle original, TextAnchor anchor)
    {
        return new GUIStyle(original) { alignment = anchor };
    }

    public static GUIStyle Bold(this GUIStyle original)
    {
        return new GUIStyle(original) { fontStyle = FontStyle.Bold };
    }

    public static GUIStyle Colourise(this GUIStyle original, Color colour)
    {
        var styleColour = new KeyValuePair<GUIStyle, Color>(original, colour);

        GUIStyle style = null;
        // A hit returns the same cached instance to every caller, so changing that instance
        // changes the style for all of them.
        if (!ColouredStyles.TryGetValue(styleColour, out style))
        {
            style = new GUIStyle(original);
            style.normal.textColor = colour;
            ColouredStyles[styleColour] = style;
        }

        return style;
    }

    public static GUIStyle RichText(this GUIStyle original)
    {
        return new GUIStyle(original) { richText = true };
    }

    public static GUIStyle Strip(this GUIStyle original, StripEdge edges = StripEdge.All)
    {
        var style = new GUIStyle(original);
        style.padding.Strip(edges);
        style.margin.Strip(edges);
        return style;
    }

    public static GUIStyle StripPadding(this GUIStyle original, StripEdge edges = StripEdge.All)
    {
        var style = new GUIStyle(original);
        style.padding.Strip(edges);
        return style;
    }

    public static GUIStyle StripMargin(this GUIStyle original, StripEdge edges = StripEdge.All)
    {
        var style = new GUIStyle(original);
        style.margin.Strip(edges);
        return style;
    }

    public static GUIStyle TextSize(this GUIStyle original, int size)
    {
        return new GUIStyle(original) { fontSize = size };
    }

    /// <summary>
    /// Edits the offset in place, zeroing each side whose StripEdge bit is set; e.g. Left | Top
    /// zeroes left and top and keeps right and bottom.
    /// </summary>
    private static void Strip(this RectOffset offset, StripEdge edges = StripEdge.All)
    {
        offset.left = (edges & StripEdge.Left) == 0 ? offset.left : 0;
        offset.right = (edges & StripEdge.Right) == 0 ? offset.right : 0;
        offset.top = (edges & StripEdge.Top) == 0 ? offset.top : 0;
        offset.bottom = (edges & StripEdge.Bottom) == 0 ? offset.bottom : 0;
    }
}
