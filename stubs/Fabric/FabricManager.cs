// Stand-in for Tazman-Audio Fabric's FabricManager (no audio here): the scene's Fabric root, found through Instance.
namespace Fabric
{
	public class FabricManager : UnityEngine.MonoBehaviour
	{
		public static FabricManager Instance { get; private set; }

		void Awake()
		{
			Instance = this;
		}

		void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}
	}
}
