// Stand-in for Unity's UnityEngine.UI.Text (no Unity here): holds the text and font settings and draws nothing; its preferred size is a plain estimate from the text's length, line count and font size.
using System;

namespace UnityEngine.UI
{
	public class Text : MaskableGraphic, ILayoutElement
	{
		[SerializeField] FontData m_FontData = FontData.defaultFontData;
		[SerializeField] protected string m_Text = string.Empty;

		[NonSerialized] TextGenerator m_TextCache;
		[NonSerialized] TextGenerator m_TextCacheForLayout;
		[NonSerialized] bool m_DisableFontTextureRebuiltCallback;

		// Roughly how wide an average glyph is, as a share of the font size.
		const float GlyphWidthPerFontSize = 0.5f;

		public virtual string text
		{
			get { return m_Text; }
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					if (string.IsNullOrEmpty(m_Text))
						return;
					m_Text = string.Empty;
				}
				else if (m_Text != value)
				{
					m_Text = value;
				}
				else
				{
					return;
				}
				SetVerticesDirty();
				SetLayoutDirty();
			}
		}

		public Font font
		{
			get { return m_FontData.font; }
			set { m_FontData.font = value; SetAllDirty(); }
		}

		public int fontSize
		{
			get { return m_FontData.fontSize; }
			set { m_FontData.fontSize = value; SetVerticesDirty(); SetLayoutDirty(); }
		}

		public FontStyle fontStyle
		{
			get { return m_FontData.fontStyle; }
			set { m_FontData.fontStyle = value; SetVerticesDirty(); SetLayoutDirty(); }
		}

		public TextAnchor alignment
		{
			get { return m_FontData.alignment; }
			set { m_FontData.alignment = value; SetVerticesDirty(); SetLayoutDirty(); }
		}

		public HorizontalWrapMode horizontalOverflow
		{
			get { return m_FontData.horizontalOverflow; }
			set { m_FontData.horizontalOverflow = value; SetVerticesDirty(); SetLayoutDirty(); }
		}

		public VerticalWrapMode verticalOverflow
		{
			get { return m_FontData.verticalOverflow; }
			set { m_FontData.verticalOverflow = value; SetVerticesDirty(); SetLayoutDirty(); }
		}

		public float lineSpacing
		{
			get { return m_FontData.lineSpacing; }
			set { m_FontData.lineSpacing = value; SetVerticesDirty(); SetLayoutDirty(); }
		}

		public TextGenerator cachedTextGenerator
		{
			get { return m_TextCache ?? (m_TextCache = new TextGenerator()); }
		}

		public TextGenerator cachedTextGeneratorForLayout
		{
			get { return m_TextCacheForLayout ?? (m_TextCacheForLayout = new TextGenerator()); }
		}

		public float pixelsPerUnit
		{
			get
			{
				Canvas localCanvas = canvas;
				return localCanvas != null ? localCanvas.scaleFactor : 1f;
			}
		}

		public TextGenerationSettings GetGenerationSettings(Vector2 extents)
		{
			TextGenerationSettings settings = new TextGenerationSettings();
			settings.generationExtents = extents;
			settings.font = font;
			settings.fontSize = fontSize;
			settings.fontStyle = fontStyle;
			settings.lineSpacing = lineSpacing;
			settings.textAnchor = alignment;
			settings.richText = m_FontData.richText;
			settings.color = color;
			settings.scaleFactor = pixelsPerUnit;
			settings.horizontalOverflow = horizontalOverflow;
			settings.verticalOverflow = verticalOverflow;
			settings.pivot = rectTransform != null ? rectTransform.pivot : new Vector2(0.5f, 0.5f);
			return settings;
		}

		public static Vector2 GetTextAnchorPivot(TextAnchor anchor)
		{
			switch (anchor)
			{
				case TextAnchor.LowerLeft: return new Vector2(0f, 0f);
				case TextAnchor.LowerCenter: return new Vector2(0.5f, 0f);
				case TextAnchor.LowerRight: return new Vector2(1f, 0f);
				case TextAnchor.MiddleLeft: return new Vector2(0f, 0.5f);
				case TextAnchor.MiddleCenter: return new Vector2(0.5f, 0.5f);
				case TextAnchor.MiddleRight: return new Vector2(1f, 0.5f);
				case TextAnchor.UpperLeft: return new Vector2(0f, 1f);
				case TextAnchor.UpperCenter: return new Vector2(0.5f, 1f);
				case TextAnchor.UpperRight: return new Vector2(1f, 1f);
				default: return Vector2.zero;
			}
		}

		// The glyphs are not laid out here, so the mesh stays empty.
		protected override void OnPopulateMesh(VertexHelper toFill)
		{
			toFill.Clear();
		}

		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }

		public virtual float minWidth { get { return 0f; } }
		public virtual float minHeight { get { return 0f; } }
		public virtual int layoutPriority { get { return 0; } }

		public virtual float preferredWidth
		{
			get
			{
				int longest = 0;
				foreach (string line in Lines())
					longest = Math.Max(longest, line.Length);
				return longest * fontSize * GlyphWidthPerFontSize;
			}
		}

		public virtual float preferredHeight
		{
			get
			{
				string[] lines = Lines();
				return lines.Length == 0 ? 0f : fontSize + (lines.Length - 1) * fontSize * lineSpacing;
			}
		}

		string[] Lines()
		{
			return string.IsNullOrEmpty(m_Text) ? new string[0] : m_Text.Split('\n');
		}
	}
}
