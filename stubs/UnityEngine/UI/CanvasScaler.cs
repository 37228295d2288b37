// Stand-in for Unity's UnityEngine.UI.CanvasScaler, GraphicRaycaster and Mask (no Unity here): the scaler works out its canvas's scale factor each frame; nothing is hit-tested or clipped.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour
	{
		public enum ScaleMode
		{
			ConstantPixelSize,
			ScaleWithScreenSize
		}

		[SerializeField] protected ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
		[SerializeField] protected float m_ScaleFactor = 1f;
		[SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
		[SerializeField] protected float m_MatchWidthOrHeight = 0f;

		public ScaleMode uiScaleMode
		{
			get { return m_UiScaleMode; }
			set { m_UiScaleMode = value; }
		}

		public float scaleFactor
		{
			get { return m_ScaleFactor; }
			set { m_ScaleFactor = Mathf.Max(0.01f, value); }
		}

		public Vector2 referenceResolution
		{
			get { return m_ReferenceResolution; }
			set { m_ReferenceResolution = value; }
		}

		public float matchWidthOrHeight
		{
			get { return m_MatchWidthOrHeight; }
			set { m_MatchWidthOrHeight = value; }
		}

		// Hands the canvas its scale each frame, as Unity's scaler does.
		protected virtual void Update()
		{
			Canvas canvas = GetComponent<Canvas>();
			if (canvas == null || !canvas.isRootCanvas)
				return;
			if (m_UiScaleMode == ScaleMode.ConstantPixelSize)
			{
				canvas.scaleFactor = m_ScaleFactor;
			}
			else if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize)
			{
				// Matching in log space: 0 follows the width, 1 the height, between blends the two.
				float logWidth = Mathf.Log(Screen.width / m_ReferenceResolution.x, 2f);
				float logHeight = Mathf.Log(Screen.height / m_ReferenceResolution.y, 2f);
				canvas.scaleFactor = Mathf.Pow(2f, Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight));
			}
		}
	}

	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : UIBehaviour
	{
	}

	[RequireComponent(typeof(RectTransform))]
	public class Mask : UIBehaviour
	{
	}
}
