// Stand-in for Tazman-Audio Fabric's DebugLog component: holds whether info messages are wanted; logs nothing.
namespace Fabric
{
	public class DebugLog : UnityEngine.MonoBehaviour
	{
		public bool _enableInfos;
	}
}
