// Stand-in for Tazman-Audio Fabric's TimelineComponent (no audio here): a Component with its curve Point type.
namespace Fabric
{
	public class TimelineComponent : Component
	{
		public struct Point
		{
			public float _x;
			public float _y;
		}
	}
}
