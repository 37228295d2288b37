// Stand-in for Unity's UnityEngine.UI.CanvasUpdateRegistry (no Unity here): no canvas is ever rebuilt, so it is never in the middle of a rebuild.
namespace UnityEngine.UI
{
	public class CanvasUpdateRegistry
	{
		public static bool IsRebuildingLayout()
		{
			return false;
		}

		public static bool IsRebuildingGraphics()
		{
			return false;
		}
	}
}
