/*
 * Helper code for creating textures. It picks the first half- or float-precision format the device
 * supports and creates clamped, bilinear, unmipped textures in that format. It also maps a
 * roughness value to a Blinn-Phong specular power.
 */
using UnityEngine;
using TextureFormat = UnityEngine.TextureFormat; // there's a conflict with GameSparks.Api

[ExecuteInEditMode]
public class LightingTextures : MonoBehaviour 
{
    private TextureFormat[] desiredTextureFormats = new TextureFormat[] // in preferred order
    {
        TextureFormat.RHalf,
        TextureFormat.RFloat,
        TextureFormat.RGHalf,
        TextureFormat.RGFloat,
        TextureFormat.RGBAHalf,
        TextureFormat.RGBAFloat,
    };
	// Update is called once per frame
	void Update () 
    {
	
	}

    void OnDisable()
    {

    }

    /// <summary>
    /// Falls back to ARGB32, with an error log, when none of the listed formats is supported.
    /// </summary>
    TextureFormat GetTextureFormat()
    {
        foreach(TextureFormat format in desiredTextureFormats)
        {
            if(SystemInfo.SupportsTextureFormat(format))
            {
                return format;
            }
        }
        
        TextureFormat FALLBACK_FORMAT = TextureFormat.ARGB32;
        Debug.LogError("FALLBACK: Using TextureFormat: {0}", FALLBACK_FORMAT);
        return FALLBACK_FORMAT;
    }


    Texture2D CreateTexture(int width, int height)
    {
        Texture2D texture = new Texture2D(width, height, GetTextureFormat(), false);
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.filterMode = FilterMode.Bilinear;
        texture.anisoLevel = 1;

        return texture;
    }
    
    /// <summary>
    /// Example: roughness 0 gives ln(0.998) ≈ -0.002, so r ≈ -4995 and the power ≈ 2.5e7; roughness
    /// 1 gives ln(0.03) ≈ -3.51, so r ≈ -2.85 and the power ≈ 8.1. Squaring removes the negative
    /// sign.
    /// </summary>
    float RoughnessToSpecPower(float roughness)
    {
        // Blinn-Phong MIP calculation taken from Point Lights - www.gamasutra.com/view/feature/131369/point_lights_and_gaussian_specular_.php?page=3

        float r = 10.0f / Mathf.Log((1.0f - roughness) * 0.968f + 0.03f); // Direct3D 11 - Ultra
        return r * r;
    }

    
}
