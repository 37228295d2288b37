// Stand-in for Unity's UnityEngine.UI.Scrollbar (no Unity here): holds a value clamped to 0..1 and the handle's size.
namespace UnityEngine.UI
{
	public class Scrollbar : Selectable
	{
		[SerializeField] float m_Value;
		[SerializeField] float m_Size = 0.2f;

		public float value
		{
			get { return m_Value; }
			set { m_Value = Mathf.Clamp01(value); }
		}

		public float size
		{
			get { return m_Size; }
			set { m_Size = Mathf.Clamp01(value); }
		}
	}
}
