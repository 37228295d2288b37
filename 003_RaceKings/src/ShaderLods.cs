/*
 * Holds the current shader quality level as global state and turns it into global shader keywords
 * and settings. SetLod enables one SHADER_LOD_n keyword and applies a preset. The particle-shading
 * setter also toggles its keyword, while the cubemap-blending and specular-count setters only
 * store values for other code, such as the shader warm-up, to read.
 */
using UnityEngine;

public static class ShaderLods 
{
    /*
    Lods

    1) HighLod
        High Quality, cubemap blend, 2 specular, particle shading
    2) MidLod
        Mid Quality, cubemap single, 2 specular, 
    3) LowLod
        Low Quailty, cubemap single, 1 specular
    */
    public static int Lod { get; private set; }      // current Lod of the shader

    public static int HighLod = 0;
    public static int MidLod = 1;
    public static int LowLod = 2;

    public static bool ParticleShading { get; private set; }    // Enable/Disable Particle Shading
    public static string ParticleShadingKeyword = "PARTICLE_SHADING";

    public static bool ReflectionCubemapBlending { get; private set; }  // Enable/Disable Cubemap Blending
    public static string[] ReflectionCubemapKeywords = 
    { 
        "REFLECTION_CUBEMAP_SINGLE", 
        "REFLECTION_CUBEMAP_BLEND" 
    };

    public static int NumSpecularLights { get; private set; }     // Number of Specular Lights to calculate in shader
    public static int MinSpecularLights = 1;
    public static int MaxSpecularLights = 2;
    public static string[] SpecularLightKeywords = 
    { 
        "ONE_SPEC_LIGHT", 
        "TWO_SPEC_LIGHTS" 
    };

    /// <summary>
    /// Example: lod 1 gives "SHADER_LOD_1".
    /// </summary>
    public static string GetLodKeyword(int lod)
    {
        return "SHADER_LOD_" + lod;
    }

    public static void SetLod(int lod)
    {
        Lod = lod;

        // The loop covers levels 0 to LowLod, so a lod outside that range leaves every level
        // keyword disabled and falls through to the last branch below.
        for (int i = 0; i <= LowLod; ++i)
        {
            string modKeyword = GetLodKeyword(i);
            if (i == lod)
            {
                Shader.EnableKeyword(modKeyword);
            }
            else
            {
                Shader.DisableKeyword(modKeyword);
            }
        }

        if (lod == HighLod)
        {
            EnableParticleShading(true);
            EnableReflectionCubemapBlending(true);
            SetNumSpecularLights(MaxSpecularLights);
        }
        else if(lod == MidLod)
        {
            EnableParticleShading(false);
            EnableReflectionCubemapBlending(false);
            SetNumSpecularLights(MinSpecularLights);
        }
        else
        {
            EnableParticleShading(false);
            EnableReflectionCubemapBlending(false);
            SetNumSpecularLights(MinSpecularLights);
        }
    }
    
    // options
    public static void EnableParticleShading(bool enable)
    {
        ParticleShading = enable;

        if (enable)
        {
            Shader.EnableKeyword(ParticleShadingKeyword);
        }
        else
        {
            Shader.DisableKeyword(ParticleShadingKeyword);
        }
    }
    
    public static void EnableReflectionCubemapBlending(bool enable)
    {
        // Only records the flag; no keyword from ReflectionCubemapKeywords is toggled here.
        ReflectionCubemapBlending = enable;
    }

    
    public static void SetNumSpecularLights(int max)
    {
        // Stores the count exactly as given, without clamping it to MinSpecularLights or
        // MaxSpecularLights.
        NumSpecularLights = max;
    }
}
