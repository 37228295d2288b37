/*
 * Stores a cubemap position and a box given as per-axis min and max, and writes them to a
 * material's slot-1 reflection properties.
 */
using UnityEngine;

public class ReflectionCubemapBoxProjection : ScriptableObject
{
    public Vector3 CubemapPos;
    public float BoxMinX = -5.0f;
    public float BoxMaxX = 5.0f;
    public float BoxMinY = -5.0f;
    public float BoxMaxY = 5.0f;
    public float BoxMinZ = -5.0f;
    public float BoxMaxZ = 5.0f;

    /// <summary>
    /// Uses fixed slot-1 names rather than ReflectionCubemapPropertyIDs.
    /// </summary>
    public void SetShaderProperties(Material mat)
    {
        mat.SetVector("_ReflectionCubemapPosAndHDRScale1", CubemapPos);
        mat.SetVector("_ReflectionCubemapMin1", new Vector3(BoxMinX, BoxMinY, BoxMinZ));
        mat.SetVector("_ReflectionCubemapMax1", new Vector3(BoxMaxX, BoxMaxY, BoxMaxZ));
    }
}
