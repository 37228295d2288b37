/*
 * Computes, from a billboard's transform, a plane and two edge planes that a shader uses to
 * project a texture onto the billboard. ReflectionBillboardPropertyIDs builds per-slot shader
 * property IDs by appending the slot index to fixed names. SetShaderProperties then uploads one
 * billboard into that slot. SetShaderKeywords picks the variant matching how many slots are in
 * use.
 */
using UnityEngine;

public struct ReflectionBillboardPropertyIDs
{
    public int PlaneID;
    public int UPlaneID;
    public int VPlaneID;
    public int UVScaleID;
    public int TexID;

    public ReflectionBillboardPropertyIDs(int index)
    {
        PlaneID = Shader.PropertyToID("_ReflectionBillboardPlane" + index);
        UPlaneID = Shader.PropertyToID("_ReflectionBillboardUPlane" + index);
        VPlaneID = Shader.PropertyToID("_ReflectionBillboardVPlane" + index);
        UVScaleID = Shader.PropertyToID("_ReflectionBillboardUVScale" + index);
        TexID = Shader.PropertyToID("_ReflectionBillboardTex" + index);
    }
}

[ExecuteInEditMode]
public class ReflectionBillboard : MonoBehaviour
{
    public static int MaxBillboards = 3;
    private static string[] ShaderKeywords =
    {
        "ONE_REFLECTION_BILLBOARD",
        "TWO_REFLECTION_BILLBOARDS",
        "THREE_REFLECTION_BILLBOARDS",
    };

    public float UTiling = 1;
    public float VTiling = 1;
    public Texture2D Texture;

    private Vector4 BillboardPlane;
    private Vector4 UPlane;
    private Vector4 VPlane;
    private Vector4 UVScales;

    public static void SetShaderKeywords(Material mat, int billboardCount)
    {
        // Only the keyword for billboardCount is enabled. A count of 0 or above MaxBillboards
        // disables all three.
        for (int i = 1; i <= MaxBillboards; ++i)
        {
            if (i == billboardCount)
            {
                mat.EnableKeyword(ShaderKeywords[i - 1]);
            }
            else
            {
                mat.DisableKeyword(ShaderKeywords[i - 1]);
            }
        }
    }

    public void SetShaderProperties(Material mat, ReflectionBillboardPropertyIDs ids)
    {
        mat.SetVector(ids.PlaneID, BillboardPlane);
        mat.SetVector(ids.UPlaneID, UPlane);
        mat.SetVector(ids.VPlaneID, VPlane);
        mat.SetVector(ids.UVScaleID, UVScales);
        mat.SetTexture(ids.TexID, Texture);
    }

    private void UpdateShaderProperties()
    {
        // The plane faces opposite the transform's forward and passes through its position.
        Plane billboardPlane = new Plane(-transform.forward, transform.position);
        BillboardPlane = MathUtils.PlaneToVector4(billboardPlane);

        // The U plane passes through the left edge of the billboard. After dividing by the x
        // scale, the signed distance runs 0 to 1 across the width. For example, scale 4 with a
        // point at the centre gives 2/4 = 0.5.
        Plane uPlane = new Plane(transform.right, transform.position - (transform.right * transform.localScale.x * 0.5f));
        UPlane = MathUtils.PlaneToVector4(uPlane) / transform.localScale.x; // Divide by scale so we don't have to multiply it in the shader
        Plane vPlane = new Plane(transform.up, transform.position - (transform.up * transform.localScale.y * 0.5f));
        VPlane = MathUtils.PlaneToVector4(vPlane) / transform.localScale.y; // Divide by scale so we don't have to multiply it in the shader

        UVScales = new Vector4(UTiling, VTiling, 0, 0);
    }

    /// <summary>
    /// Planes are computed only here, so moving or scaling the transform afterwards leaves them
    /// unchanged.
    /// </summary>
    private void Awake()
    {
        UpdateShaderProperties();
    }
}
