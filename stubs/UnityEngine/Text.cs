// Stand-in for Unity's text machinery (UnityEngine.Font, TextGenerator, TextGenerationSettings, UILineInfo, text enums, TextAsset): no glyphs here; layout is a plain fixed-width estimate.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }

    public sealed class Font : Object
    {
        // Raised when a dynamic font's glyph texture is rebuilt; there is no glyph texture here.
        public static event Action<Font> textureRebuilt;

        public Material material { get; set; }

        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public FontStyle fontStyle;
        public TextAnchor textAnchor;
        public bool alignByGeometry;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
        public bool updateBounds;
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
        public bool generateOutOfBounds;
    }

    public struct UILineInfo
    {
        public int startCharIdx;
        public int height;
        public float topY;
    }

    // Lays text out with every character half the font size wide and lines one font size high.
    public sealed class TextGenerator
    {
        private readonly List<UILineInfo> lineList = new List<UILineInfo>();
        private readonly List<Rect> glyphs = new List<Rect>();

        public IList<UILineInfo> lines { get { return lineList; } }

        public void Invalidate()
        {
            lineList.Clear();
            glyphs.Clear();
        }

        public bool Populate(string str, TextGenerationSettings settings)
        {
            Invalidate();
            str = str ?? string.Empty;
            float size = settings.fontSize <= 0 ? 14 : settings.fontSize;
            float charWidth = size * 0.5f, lineHeight = size * (settings.lineSpacing <= 0 ? 1f : settings.lineSpacing);
            float maxWidth = settings.horizontalOverflow == HorizontalWrapMode.Wrap && settings.generationExtents.x > 0 ? settings.generationExtents.x : float.MaxValue;
            float x = 0, top = 0;
            lineList.Add(new UILineInfo { startCharIdx = 0, height = (int)lineHeight, topY = top });
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == '\n' || (x + charWidth > maxWidth && x > 0))
                {
                    x = 0;
                    top -= lineHeight;
                    lineList.Add(new UILineInfo { startCharIdx = str[i] == '\n' ? i + 1 : i, height = (int)lineHeight, topY = top });
                }
                glyphs.Add(new Rect(x, top - lineHeight, str[i] == '\n' ? 0 : charWidth, lineHeight));
                if (str[i] != '\n') x += charWidth;
            }
            return true;
        }
    }

    public class TextAsset : Object
    {
        private readonly string content = string.Empty;

        public string text { get { return content; } }
        public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(content); } }
    }
}
