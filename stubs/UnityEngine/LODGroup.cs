// Stand-in for Unity's UnityEngine.LODGroup (no Unity here): a component that holds its settings and switches nothing.
namespace UnityEngine
{
	public class LODGroup : Component
	{
		public bool enabled { get; set; } = true;
		public int lodCount { get { return 0; } }
		public float size { get; set; } = 1f;
		public Vector3 localReferencePoint { get; set; }
		public void ForceLOD(int index) { }
		public void RecalculateBounds() { }
	}
}
