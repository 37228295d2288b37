/*
 * Pushes lighting constants, plus the first directional light's direction and colour, into global
 * shader properties. In the editor this happens every frame, so inspector edits show at once; in a
 * player it happens only on the first Update.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ShaderConsts : MonoBehaviour
{
    bool ConstsInitialised = false;
    public float LightmapScale = 2.0f;
    public float LightmapSpecScale = 1.0f;

    public Color ReflectionCubemapAmbientColor = new Color(0.1f, 0.1f, 0.1f, 0.0f);
    public Color ReflectionCubemapSkyColor = new Color(0.25f, 0.25f, 0.25f, 0.0f);

    /// <summary>
    /// Forces the high LOD in edit mode so that the full-quality keywords are enabled.
    /// </summary>
    void Awake()
    {
        // ensure scene gets proper lod in editor
        if( Application.isEditor && !Application.isPlaying )
        {
            ShaderLods.SetLod( ShaderLods.HighLod );
        }
    }

	void Update ()
    {
        if (ConstsInitialised && !Application.isEditor)
            return;

        Shader.SetGlobalFloat ("_LightmapScale", LightmapScale);
        Shader.SetGlobalFloat ("_LightmapSpecScale", LightmapSpecScale);

        Shader.SetGlobalColor("_ReflectionCubemapAmbientColor", ReflectionCubemapAmbientColor);
        Shader.SetGlobalColor("_ReflectionCubemapSkyColor", ReflectionCubemapSkyColor);

        Light[] directionalLights = Light.GetLights(LightType.Directional, 0);

        if (directionalLights.Length >= 1)
        {
            Light l = directionalLights[0];
            Shader.SetGlobalVector("_EnvLightDir", -l.transform.forward);
            // The light's colour is scaled by its intensity before being converted to linear
            // space.
            Shader.SetGlobalVector("_EnvLightColor", CarVisuals.ToLinear(l.color * l.intensity));

            // During play the light is switched off once its direction and colour have been copied
            // into the globals.
            if (Application.isPlaying)
            {
                l.enabled = false;
            }
        }

        ConstsInitialised = true;
	}

}
