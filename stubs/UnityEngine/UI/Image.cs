// Stand-in for Unity's UnityEngine.UI.Image and RawImage (no Unity here): they hold the sprite or texture, colour and fill and draw nothing.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic, ILayoutElement
	{
		[SerializeField] Sprite m_Sprite;
		Sprite m_OverrideSprite;
		[SerializeField] float m_FillAmount = 1f;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set
			{
				if (m_Sprite == value)
					return;
				m_Sprite = value;
				SetAllDirty();
			}
		}

		public Sprite overrideSprite
		{
			get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; }
			set
			{
				if (m_OverrideSprite == value)
					return;
				m_OverrideSprite = value;
				SetAllDirty();
			}
		}

		public float fillAmount
		{
			get { return m_FillAmount; }
			set
			{
				float clamped = Mathf.Clamp01(value);
				if (m_FillAmount == clamped)
					return;
				m_FillAmount = clamped;
				SetVerticesDirty();
			}
		}

		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }

		public virtual float minWidth { get { return 0f; } }
		public virtual float minHeight { get { return 0f; } }
		public virtual int layoutPriority { get { return 0; } }

		// A sprite's own size in pixels.
		public virtual float preferredWidth
		{
			get { return overrideSprite != null ? overrideSprite.rect.width : 0f; }
		}

		public virtual float preferredHeight
		{
			get { return overrideSprite != null ? overrideSprite.rect.height : 0f; }
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;

		public Texture texture
		{
			get { return m_Texture; }
			set
			{
				if (m_Texture == value)
					return;
				m_Texture = value;
				SetVerticesDirty();
				SetMaterialDirty();
			}
		}
	}
}
