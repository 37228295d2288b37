/*
 * Holds up to two reflection cubemaps with blend weights, and picks the shader keyword variant for
 * them: the second keyword when every slot is filled, the first otherwise. CopyFrom copies the
 * source's entries one by one into this instance's own arrays, so the two instances do not share
 * arrays afterwards.
 */
using UnityEngine;

public struct ActiveReflectionCubemaps
{
    /// <summary>
    /// The arrays are sized from this value at construction, but CopyFrom copies only indices 0 and
    /// 1.
    /// </summary>
    public static int MaxCubemaps = 2;
    public int Count;
    public float[] Weights;
    public ReflectionCubemap[] Cubemaps;

    public ActiveReflectionCubemaps(int initialCount)
    {
        this.Count = initialCount;
        Weights = new float[MaxCubemaps];
        Cubemaps = new ReflectionCubemap[MaxCubemaps];
    }

    public void SetShaderKeywords(Material mat)
    {
        SetShaderKeywords(mat, Count == MaxCubemaps);
    }

    public static void SetShaderKeywords(Material mat, bool blendEnabled)
    {
        if (blendEnabled)
        {
            mat.DisableKeyword(ShaderLods.ReflectionCubemapKeywords[0]);
            mat.EnableKeyword(ShaderLods.ReflectionCubemapKeywords[1]);
        }
        else
        {
            mat.EnableKeyword(ShaderLods.ReflectionCubemapKeywords[0]);
            mat.DisableKeyword(ShaderLods.ReflectionCubemapKeywords[1]);
        }
    }

    public void CopyFrom(ActiveReflectionCubemaps arc)
    {
        Count = arc.Count;
        Weights[0] = arc.Weights[0];
        Weights[1] = arc.Weights[1];
        Cubemaps[0] = arc.Cubemaps[0];
        Cubemaps[1] = arc.Cubemaps[1];
    }
}
