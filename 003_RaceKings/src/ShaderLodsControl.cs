/*
 * A component that forwards instance calls to the matching static ShaderLods methods, giving scene
 * objects and event bindings an instance target for changing shader quality.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ShaderLodsControl : MonoBehaviour
{
    public void SetLod(int lod)
    {
        ShaderLods.SetLod(lod);
    }
    public void EnableParticleShading(bool enable)
    {
        ShaderLods.EnableParticleShading(enable);
    }
    public void EnableReflectionCubemapBlending(bool enable)
    {
        ShaderLods.EnableReflectionCubemapBlending(enable);
    }
    public void SetMaxSpecularLights(int max)
    {
        ShaderLods.SetNumSpecularLights(max);
    }
}
