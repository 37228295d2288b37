/*
 * Describes meshes for logs: Size counts vertices, triangle indices and submeshes, and Info
 * renders one mesh, or a before → after pair naming the second only when its name differs.
 */
using UnityEngine;

public static class MeshExtensions
{
    public static string Info(this Mesh first, Mesh second = null)
    {
        var desc = first == null ? "null" : "{0}: {1}".Args(first.name.Quote(), first.Size().Description());
        if (second != null)
        {
            desc += " → ";
            if (first == null || second.name != first.name)
                desc += "{0}: ".Args(second.name.Quote());
            desc += second.Size().Description();
        }
        return desc;
    }

    public static MeshSize Size(this Mesh mesh)
    {
        var verts = mesh.vertices.Length;
        var tris = (verts > 0) ? mesh.triangles.Length : 0;
        return new MeshSize(verts, tris, mesh.subMeshCount);
    }
}
