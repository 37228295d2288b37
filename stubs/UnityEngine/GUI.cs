// Stand-in for Unity's immediate-mode GUI (UnityEngine.GUI, GUILayout, GUILayoutOption, GUIStyle, GUIStyleState, GUISkin, GUIContent, Event, EventType): styles hold their settings; nothing is drawn, no control is ever clicked and fields give back the value passed.
namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, Layout = 8, Used = 12 }

    public sealed class Event
    {
        // No input reaches the GUI here: the one event is always a layout pass.
        private static readonly Event Layout = new Event();

        public static Event current { get { return Layout; } }

        public EventType type { get { return EventType.Layout; } }
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; } = new Color(0f, 0f, 0f, 1f);

        internal GUIStyleState Copy() { return new GUIStyleState { textColor = textColor }; }
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name;
            normal = other.normal.Copy();
            hover = other.hover.Copy();
            active = other.active.Copy();
            focused = other.focused.Copy();
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
            alignment = other.alignment;
            fontStyle = other.fontStyle;
            fontSize = other.fontSize;
            richText = other.richText;
            wordWrap = other.wordWrap;
        }

        // (GUIStyle)"box" finds the current skin's style of that name.
        public static implicit operator GUIStyle(string str) { return GUI.skin.FindStyle(str) ?? new GUIStyle(); }

        public string name { get; set; } = string.Empty;
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);
        public RectOffset margin { get; set; } = new RectOffset(0, 0, 0, 0);
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public FontStyle fontStyle { get; set; } = FontStyle.Normal;
        public int fontSize { get; set; }
        public bool richText { get; set; }
        public bool wordWrap { get; set; }

        // No font here: the same fixed-width estimate as the text layout stand-in (half the font size a character).
        public Vector2 CalcSize(GUIContent content)
        {
            float size = fontSize <= 0 ? 14 : fontSize;
            int length = content == null || content.text == null ? 0 : content.text.Length;
            return new Vector2(padding.left + padding.right + length * size * 0.5f, padding.top + padding.bottom + size);
        }

        internal static GUIStyle Make(string name, int pad, int mar, Color text, TextAnchor align = TextAnchor.UpperLeft)
        {
            var style = new GUIStyle { name = name, padding = new RectOffset(pad, pad, pad, pad), margin = new RectOffset(mar, mar, mar, mar), alignment = align };
            style.normal.textColor = style.hover.textColor = style.active.textColor = style.focused.textColor = text;
            return style;
        }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = GUIStyle.Make("box", 4, 4, new Color(0.8f, 0.8f, 0.8f, 1f), TextAnchor.UpperCenter);
        public GUIStyle label { get; set; } = GUIStyle.Make("label", 3, 4, new Color(0.9f, 0.9f, 0.9f, 1f));
        public GUIStyle button { get; set; } = GUIStyle.Make("button", 6, 4, new Color(0.9f, 0.9f, 0.9f, 1f), TextAnchor.MiddleCenter);
        public GUIStyle toggle { get; set; } = GUIStyle.Make("toggle", 3, 4, new Color(0.9f, 0.9f, 0.9f, 1f));
        public GUIStyle window { get; set; } = GUIStyle.Make("window", 8, 0, new Color(0.9f, 0.9f, 0.9f, 1f), TextAnchor.UpperCenter);

        internal GUIStyle FindStyle(string styleName)
        {
            foreach (var style in new[] { box, label, button, toggle, window })
                if (style != null && string.Equals(style.name, styleName, System.StringComparison.OrdinalIgnoreCase))
                    return style;
            return null;
        }
    }

    public class GUIContent
    {
        public GUIContent(string text) { this.text = text; }

        public string text { get; set; }
    }

    public class GUI
    {
        private static GUISkin current;

        public static bool enabled { get; set; } = true;
        public static Color color { get; set; } = Color.white;

        // Setting null goes back to the built-in skin, as in Unity.
        public static GUISkin skin
        {
            get { return current ?? (current = ScriptableObject.CreateInstance<GUISkin>()); }
            set { current = value; }
        }
    }

    public sealed class GUILayoutOption
    {
        internal readonly string kind;
        internal readonly object value;

        internal GUILayoutOption(string kind, object value) { this.kind = kind; this.value = value; }
    }

    public class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption("Width", width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption("Height", height); }
        public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption("MinWidth", minWidth); }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption("ExpandWidth", expand); }

        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }

        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }

        public static bool Button(string text, params GUILayoutOption[] options) { return false; }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return false; }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }

        public static string TextField(string text, params GUILayoutOption[] options) { return text; }
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options) { return text; }
        public static string TextArea(string text, params GUILayoutOption[] options) { return text; }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
    }
}
