// Stand-in for Unity's text machinery (UnityEngine.Font, TextGenerator, TextGenerationSettings, UILineInfo, text enums, TextAsset): no glyphs here; layout is a plain fixed-width estimate.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1 }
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
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
    }

    public struct UILineInfo
    {
        public int startCharIdx;
    }

    // Lays text out with every character half the font size wide and lines one font size high.
    public sealed class TextGenerator
    {
        private readonly List<UILineInfo> lineList = new List<UILineInfo>();
        private readonly List<UIVertex> vertList = new List<UIVertex>();

        public IList<UILineInfo> lines { get { return lineList; } }
        // Four vertices a character (top left, top right, bottom right, bottom left), from the top left of the rect.
        public IList<UIVertex> verts { get { return vertList; } }

        public void Invalidate()
        {
            lineList.Clear();
            vertList.Clear();
        }

        public bool Populate(string str, TextGenerationSettings settings)
        {
            Invalidate();
            str = str ?? string.Empty;
            float charWidth = FontSize(settings) * 0.5f, lineHeight = LineHeight(settings);
            float maxWidth = settings.horizontalOverflow == HorizontalWrapMode.Wrap && settings.generationExtents.x > 0 ? settings.generationExtents.x : float.MaxValue;
            float left = -settings.pivot.x * settings.generationExtents.x, x = 0, top = (1f - settings.pivot.y) * settings.generationExtents.y;
            lineList.Add(new UILineInfo { startCharIdx = 0 });
            for (int i = 0; i < str.Length; i++)
            {
                bool newline = str[i] == '\n';
                if (!newline && x + charWidth > maxWidth && x > 0)
                    NewLine(i, ref x, ref top, lineHeight);
                float w = newline ? 0 : charWidth;
                AddVert(left + x, top, settings.color);
                AddVert(left + x + w, top, settings.color);
                AddVert(left + x + w, top - lineHeight, settings.color);
                AddVert(left + x, top - lineHeight, settings.color);
                x += w;
                if (newline)
                    NewLine(i + 1, ref x, ref top, lineHeight);
            }
            return true;
        }

        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            settings.generationExtents = Vector2.zero;
            Populate(str, settings);
            float width = 0f;
            foreach (var v in vertList)
                width = Mathf.Max(width, v.position.x);
            return width;
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            Populate(str, settings);
            return lineList.Count * LineHeight(settings);
        }

        private static float FontSize(TextGenerationSettings settings) { return settings.fontSize <= 0 ? 14 : settings.fontSize; }
        private static float LineHeight(TextGenerationSettings settings) { return FontSize(settings) * (settings.lineSpacing <= 0 ? 1f : settings.lineSpacing); }

        private void NewLine(int startCharIdx, ref float x, ref float top, float lineHeight)
        {
            x = 0;
            top -= lineHeight;
            lineList.Add(new UILineInfo { startCharIdx = startCharIdx });
        }

        private void AddVert(float x, float y, Color color)
        {
            UIVertex v = UIVertex.simpleVert;
            v.position = new Vector3(x, y, 0f);
            v.color = color;
            vertList.Add(v);
        }
    }

    public class TextAsset : Object
    {
        private readonly string content = string.Empty;

        public string text { get { return content; } }
    }
}
