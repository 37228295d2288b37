// Stand-in for Unity's UnityEngine.UI.ScrollRect (no Unity here): holds its content and settings; nothing scrolls it but the game's own code.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		[SerializeField] RectTransform m_Content;
		[SerializeField] float m_ScrollSensitivity = 1f;

		public RectTransform content
		{
			get { return m_Content; }
			set { m_Content = value; }
		}

		public float scrollSensitivity
		{
			get { return m_ScrollSensitivity; }
			set { m_ScrollSensitivity = value; }
		}
	}
}
