// Stand-in for Unity's UnityEngine.LODGroup (no Unity here): a component that holds its settings and switches nothing.
namespace UnityEngine
{
	public class LODGroup : Component
	{
	}
}
