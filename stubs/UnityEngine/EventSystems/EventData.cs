// Stand-in for Unity's UnityEngine.EventSystems event data (BaseEventData, PointerEventData; no Unity here): plain holders of what an input event carries.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public int pointerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 scrollDelta { get; set; }
	}
}
