// Stand-in for Unity's UnityEngine.Mesh (no Unity here): holds its vertex data, bounds computed for real; nothing is uploaded or drawn.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];

        public Vector3[] vertices
        {
            get { return (Vector3[])vertexArray.Clone(); }
            set { vertexArray = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); }
        }
        public int[] triangles { get; set; } = new int[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public int subMeshCount { get; set; } = 1;
        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (vertexArray.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            var b = new Bounds(vertexArray[0], Vector3.zero);
            foreach (var v in vertexArray)
                b.Encapsulate(v);
            bounds = b;
        }

        public void Clear()
        {
            vertexArray = new Vector3[0];
            triangles = new int[0];
            normals = new Vector3[0];
            uv = new Vector2[0];
            colors = new Color[0];
            colors32 = new Color32[0];
            bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        internal Mesh Copy()
        {
            return new Mesh
            {
                name = name, vertexArray = (Vector3[])vertexArray.Clone(), triangles = (int[])triangles.Clone(),
                normals = (Vector3[])normals.Clone(), uv = (Vector2[])uv.Clone(), colors = (Color[])colors.Clone(),
                colors32 = (Color32[])colors32.Clone(), subMeshCount = subMeshCount, bounds = bounds
            };
        }
    }
}
