/// <summary>
/// Triple of vertex, triangle and submesh counts, settable only inside the struct, with value
/// equality, addition for totals, a readable Description and a compact colon-separated ToString.
/// </summary>
public struct MeshSize
{
    public MeshSize(int verts, int tris, int subs)
    {
        Vertices = verts;
        Triangles = tris;
        SubMeshes = subs;
    }

    /// <summary>
    /// Empty has one submesh, so adding it to another size still raises the submesh count by one.
    /// </summary>
    public static readonly MeshSize Empty = new MeshSize(0, 0, 1);

    public int Vertices { get; private set; }
    public int Triangles { get; private set; }
    public int SubMeshes { get; private set; }

    public string Description()
    {
        var desc = Vertices.Item("vert");
        // With no vertices only the vertex count is shown; triangle and submesh counts are
        // appended otherwise.
        if (Vertices > 0)
        {
            var tris = Triangles.Item("tri");
            var subs = SubMeshes.Item("sub");
            desc += ", {0}, {1}".Args(tris, subs);
        }
        return desc;
    }

    public override string ToString()
    {
        return "{0}:{1}:{2}".Args(Vertices, Triangles, SubMeshes);
    }

    public override bool Equals(object obj)
    {
        if (obj == null || obj.GetType() != typeof(MeshSize))
            return false;

        var size = (MeshSize)obj;
        return Vertices == size.Vertices && Triangles == size.Triangles && SubMeshes == size.SubMeshes;
    }

    public override int GetHashCode()
    {
        // XOR of the three counts; permuted counts such as 3:6:1 and 6:3:1 share a hash but still
        // compare unequal.
        return Vertices ^ Triangles ^ SubMeshes;
    }
    
    public static bool operator ==(MeshSize a, MeshSize b)
    {
        return a.Equals(b);
    }
    
    public static bool operator !=(MeshSize a, MeshSize b)
    {
        return !a.Equals(b);
    }
    
    public static MeshSize operator +(MeshSize a, MeshSize b)
    {
        return new MeshSize
        {
            Triangles = a.Triangles + b.Triangles,
            Vertices = a.Vertices + b.Vertices,
            SubMeshes = a.SubMeshes + b.SubMeshes,
        };
    }
}
