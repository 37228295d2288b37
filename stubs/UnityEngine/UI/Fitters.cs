// Stand-in for Unity's UnityEngine.UI.ContentSizeFitter and AspectRatioFitter (no Unity here): the fitter sizes its rectangle to the preferred size when layout is rebuilt; the aspect fitter only holds its ratio.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
	{
		public enum FitMode
		{
			Unconstrained,
			MinSize,
			PreferredSize
		}

		[SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
		[SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

		public FitMode horizontalFit
		{
			get { return m_HorizontalFit; }
			set { m_HorizontalFit = value; }
		}

		public FitMode verticalFit
		{
			get { return m_VerticalFit; }
			set { m_VerticalFit = value; }
		}

		public virtual void SetLayoutHorizontal()
		{
			Fit(0, m_HorizontalFit);
		}

		public virtual void SetLayoutVertical()
		{
			Fit(1, m_VerticalFit);
		}

		void Fit(int axis, FitMode fit)
		{
			RectTransform rect = transform as RectTransform;
			if (fit == FitMode.Unconstrained || rect == null)
				return;
			float size = fit == FitMode.MinSize ? LayoutUtility.GetMinSize(rect, axis) : LayoutUtility.GetPreferredSize(rect, axis);
			rect.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class AspectRatioFitter : UIBehaviour
	{
		[SerializeField] float m_AspectRatio = 1f;

		public float aspectRatio
		{
			get { return m_AspectRatio; }
			set { m_AspectRatio = value; }
		}
	}
}
