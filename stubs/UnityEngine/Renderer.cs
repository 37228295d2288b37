// Stand-in for Unity's renderer components (UnityEngine.Renderer, MeshRenderer, TrailRenderer, ParticleSystemRenderer, MeshFilter): they hold their materials and settings and draw nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] materials = new Material[0];
        private bool instanced;
        private MaterialPropertyBlock properties;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public bool useLightProbes { get; set; } = true;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }

        public Material[] sharedMaterials
        {
            get { return (Material[])materials.Clone(); }
            set { materials = value == null ? new Material[0] : (Material[])value.Clone(); instanced = false; }
        }

        public Material sharedMaterial
        {
            get { return materials.Length > 0 ? materials[0] : null; }
            set
            {
                if (materials.Length == 0) materials = new Material[1];
                materials[0] = value;
                instanced = false;
            }
        }

        // Like Unity: reading .material gives this renderer its own copy of the shared material(s).
        public Material material
        {
            get
            {
                if (!instanced)
                {
                    for (int i = 0; i < materials.Length; i++)
                        if (materials[i] != null)
                            materials[i] = new Material(materials[i]) { name = materials[i].name + " (Instance)" };
                    instanced = true;
                }
                return materials.Length > 0 ? materials[0] : null;
            }
            set { sharedMaterial = value; instanced = true; }
        }

        public void SetPropertyBlock(MaterialPropertyBlock block) { properties = block; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class TrailRenderer : Renderer
    {
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }

    public sealed class MeshFilter : Component
    {
        private Mesh shared;
        private bool instanced;

        public Mesh sharedMesh
        {
            get { return shared; }
            set { shared = value; instanced = false; }
        }

        // Like Unity: reading .mesh gives this filter its own copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                if (shared == null)
                {
                    shared = new Mesh();
                    instanced = true;
                }
                else if (!instanced)
                {
                    shared = shared.Copy();
                    instanced = true;
                }
                return shared;
            }
            set { shared = value; instanced = true; }
        }
    }
}
