/*
 * Settings for one TextRenderer.Render call: pixel size of the render texture, padding, Text
 * layout and shader colours.
 */
using UnityEngine;

public class TextSettings {
    public int Width, Height;
    public int HorizontalPadding, VerticalPadding;
    public Font Font;
    public FontStyle FontStyle;
    public int FontSize;
    public float LineSpacing;
    public Color Foreground, Background;
    public TextAnchor Alignment;
    public HorizontalWrapMode HorizontalOverflow;
    public VerticalWrapMode VerticalOverflow;
}
