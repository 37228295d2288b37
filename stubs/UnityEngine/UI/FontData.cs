// Stand-in for Unity's UnityEngine.UI.FontData (no Unity here): the font settings a Text keeps (in its private m_FontData, which the game reads by reflection).
using System;

namespace UnityEngine.UI
{
	// A struct here (a class in Unity) so that a copied Text gets settings of its own.
	[Serializable]
	public struct FontData
	{
		public Font font { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public HorizontalWrapMode horizontalOverflow { get; set; }
		public VerticalWrapMode verticalOverflow { get; set; }
		public float lineSpacing { get; set; }
		public bool richText { get; set; }

		public static FontData defaultFontData
		{
			get
			{
				return new FontData
				{
					fontSize = 14,
					lineSpacing = 1f,
					fontStyle = FontStyle.Normal,
					alignment = TextAnchor.UpperLeft,
					horizontalOverflow = HorizontalWrapMode.Wrap,
					verticalOverflow = VerticalWrapMode.Truncate,
					richText = true
				};
			}
		}
	}
}
