/*
 * A reflection volume that supplies a cubemap, its box bounds and a fade weight to materials
 * through numbered shader slots. On Start, it loads the cubemap by resource name, copies each
 * listed material with the matching reflection keyword and cubemap, and swaps those copies into
 * every renderer under the geometry roots. Bounds and fade extents are computed once in Awake from
 * the transform and the influence fields. Callers use Influences and CalcInfluenceWeight to choose
 * and blend volumes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public struct ReflectionCubemapPropertyIDs
{
    public int CubemapID;
    public int PosAndHDRScaleID;
    public int MinID;
    public int MaxID;

    public ReflectionCubemapPropertyIDs(int index)
    {
        CubemapID = Shader.PropertyToID("_ReflectionCubemap" + index);
        PosAndHDRScaleID = Shader.PropertyToID("_ReflectionCubemapPosAndHDRScale" + index);
        MinID = Shader.PropertyToID("_ReflectionCubemapMin" + index);
        MaxID = Shader.PropertyToID("_ReflectionCubemapMax" + index);
    }
}

[ExecuteInEditMode]
public class ReflectionCubemap : MonoBehaviour
{
    private const Topic LogTopic = Topic.Cubemaps;

    /// <summary>
    /// Not serialized, so it holds a value only after LoadCubemap runs.
    /// </summary>
    [NonSerialized]
    public Cubemap Cubemap;
    [HideInInspector]
    [SerializeField]
    private string CubemapResourceName;

    [SerializeField]
    private List<Material> Materials;
    [SerializeField]
    private List<Transform> GeometryRoots;

    public float HDRScale;
    public static string ReflectionLayer = "Reflections";

    public Bounds Bounds { get; private set; }
    public float InfluenceWeight { get; set; }

    public float RoughnessPreview { get; set; }

    private Vector3 InfluenceCentre;
    private Vector3 Extents;
    private Vector3 FullInfluenceExtents;

    [HideInInspector]
    public Vector3 FullInfluenceSize = Vector3.zero;
    [HideInInspector]
    public Vector3 InfluenceOffset = Vector3.zero;

    [SerializeField]
    private string GUID;

    public string GetGUID()
    {
        return GUID;
    }

    /// <summary>
    /// Clears a slot so materials see no cubemap and zeroed bounds.
    /// </summary>
    public static void SetNullShaderProperties(Material mat, ReflectionCubemapPropertyIDs ids)
    {
        mat.SetTexture(ids.CubemapID, null);
        mat.SetVector(ids.PosAndHDRScaleID, Vector4.zero);
        mat.SetVector(ids.MinID, Vector3.zero);
        mat.SetVector(ids.MaxID, Vector3.zero);
    }

    public void SetShaderProperties(Material mat, ReflectionCubemapPropertyIDs ids)
    {
        mat.SetTexture(ids.CubemapID, Cubemap);
        // Position goes in xyz and HDRScale in w.
        mat.SetVector(ids.PosAndHDRScaleID, new Vector4(transform.position.x, transform.position.y, transform.position.z, HDRScale));
        mat.SetVector(ids.MinID, Bounds.min);
        mat.SetVector(ids.MaxID, Bounds.max);
    }

    public bool Influences(Vector3 pos)
    {
        return Bounds.Contains(pos);
    }

    /// <summary>
    /// Per axis, the distance beyond the full-influence half size is divided by the fade band
    /// width, and the largest axis wins. For example, extents 10, full 6 and distance 8 give
    /// (8-6)/(10-6) = 0.5. Points inside the full region give negative values, which are not
    /// clamped.
    /// </summary>
    public void CalcInfluenceWeight(Vector3 pos)
    {
        float x = (Mathf.Abs(pos.x - InfluenceCentre.x) - FullInfluenceExtents.x) / (Extents.x - FullInfluenceExtents.x);
        float y = (Mathf.Abs(pos.y - InfluenceCentre.y) - FullInfluenceExtents.y) / (Extents.y - FullInfluenceExtents.y);
        float z = (Mathf.Abs(pos.z - InfluenceCentre.z) - FullInfluenceExtents.z) / (Extents.z - FullInfluenceExtents.z);

        InfluenceWeight = Mathf.Max(Mathf.Max(x, y), z);
    }

    private void Awake()
    {
        // A new GUID is assigned only when the serialized one is empty.
        if (GUID == string.Empty)
        {
            GUID = System.Guid.NewGuid().ToString();
        }
        UpdateShaderProperties();
    }

    private void Start()
    {
        LoadCubemap();
    }

    private void LoadCubemap()
    {
        Info(this, "CubemapResourceName = {0}", ValueUtils.ToString(CubemapResourceName));
        // Low-memory devices and volumes with no resource name keep their original materials.
        if (string.IsNullOrEmpty(CubemapResourceName) || DeviceQuality.LowMemoryDevice())
        {
            return;
        }

        Cubemap = Resources.Load<Cubemap>(CubemapResourceName);
        Info(this, "Cubemap = {0}", ValueUtils.ToString(Cubemap));

        // Maps each original material to its single copy, so every renderer using that original
        // shares the same copy.
        var materialMap = new Dictionary<Material, Material>();
        foreach (Material material in Materials)
        {
            Material fixedMaterial = new Material(material);
            // A material whose _ReflectionCubemapGUID differs from the zero GUID gets the
            // box-projection keyword. Otherwise it gets the plain cubemap keyword.
            bool hasReflection = fixedMaterial.GetGuid("_ReflectionCubemapGUID") != "00000000000000000000000000000000";
            string keyword = !hasReflection ? "REFLECTION_CUBEMAP" : "REFLECTION_CUBEMAP_BOX_PROJECTION";
            
            fixedMaterial.EnableKeyword(keyword);
            fixedMaterial.SetTexture("_Cubemap", Cubemap);
            Info(material, "Mapping {0} to {1} with keyword {2}", ValueUtils.ToString(material), ValueUtils.ToString(fixedMaterial), keyword);
            materialMap[material] = fixedMaterial;
        }

        if (materialMap.Count > 0)
        {
            foreach (Transform root in GeometryRoots)
            {
                FixRenderers(root, materialMap);
            }
        }
    }

    /// <summary>
    /// Recursively visits the node and all descendants. It replaces only slots whose material has a
    /// copy in the map.
    /// </summary>
    private void FixRenderers(Transform node, Dictionary<Material, Material> materialMap)
    {
        var renderers = node.GetComponents<Renderer>();
        foreach (Renderer renderer in renderers)
        {
            Material[] materials = renderer.sharedMaterials;
            bool fixedUp = false;
            for (var i = 0; i < materials.Length; i++)
            {
                Material material = materials[i];
                Material fixedMat = null;
                if (material != null && materialMap.TryGetValue(material, out fixedMat))
                {
                    Info(renderer, "{0}: {1} → {2}", node.Path(), ValueUtils.ToString(material), ValueUtils.ToString(fixedMat));
                    materials[i] = fixedMat;
                    fixedUp = true;    
                }
            }

            // The array from sharedMaterials is a copy, so changes only take effect when it is
            // assigned back.
            if (fixedUp)
                renderer.sharedMaterials = materials;
        }
        foreach (Transform child in node)
        {
            FixRenderers(child, materialMap);
        }
    }

    private void UpdateShaderProperties()
    {
        // The influence box is centred on the position plus InfluenceOffset and sized by the local
        // scale. Extents are half of each size.
        InfluenceCentre = transform.position + InfluenceOffset;
        Bounds = new Bounds(InfluenceCentre, transform.localScale);

        Extents = transform.localScale * 0.5f;
        FullInfluenceExtents = FullInfluenceSize * 0.5f;
    }

    private void Info(UnityEngine.Object context, string format, params object[] args)
    {
    }
}
