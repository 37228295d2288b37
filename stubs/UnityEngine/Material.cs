// Stand-in for Unity's UnityEngine.Material, MaterialPropertyBlock and Shader (no Unity here): they hold the values set on them; nothing is compiled or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Found = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        private static readonly HashSet<string> GlobalKeywords = new HashSet<string>();
        private static readonly Dictionary<int, object> Globals = new Dictionary<int, object>();

        private Shader(string shaderName) { name = shaderName; }

        // There are no compiled shaders here: any name gives the one Shader object of that name.
        public static Shader Find(string name)
        {
            if (name == null) return null;
            Shader shader;
            if (!Found.TryGetValue(name, out shader) || shader == null)
                Found[name] = shader = new Shader(name);
            return shader;
        }

        public static int PropertyToID(string name)
        {
            int id;
            if (!Ids.TryGetValue(name, out id))
                Ids[name] = id = Ids.Count + 1;
            return id;
        }

        public static void EnableKeyword(string keyword) { GlobalKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { GlobalKeywords.Remove(keyword); }

        public static void SetGlobalColor(string name, Color value) { Globals[PropertyToID(name)] = value; }
        public static void SetGlobalFloat(string name, float value) { Globals[PropertyToID(name)] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { Globals[PropertyToID(name)] = value; }
        public static void SetGlobalTexture(string name, Texture value) { Globals[PropertyToID(name)] = value; }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();
        private readonly HashSet<string> keywords = new HashSet<string>();
        private int queue = -1;

        // For Object.Instantiate, which copies the fields.
        private Material() { }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : string.Empty;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            queue = source.queue;
            values = new Dictionary<int, object>(source.values);
            keywords = new HashSet<string>(source.keywords);
        }

        public Shader shader { get; set; }

        // -1 in Unity means "the shader's queue"; with no shader source the geometry queue (2000) stands for it.
        public int renderQueue
        {
            get { return queue < 0 ? 2000 : queue; }
            set { queue = value; }
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        private T Get<T>(int id)
        {
            object value;
            return values.TryGetValue(id, out value) && value is T ? (T)value : default(T);
        }

        public bool HasProperty(string name) { return values.ContainsKey(Shader.PropertyToID(name)); }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { values[nameID] = value; }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return Get<Color>(nameID); }

        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { values[nameID] = value; }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { values[nameID] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return Get<float>(nameID); }

        // Unity keeps ints as floats in a material.
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { values[nameID] = value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return Get<Texture>(nameID); }

        public void SetMatrix(int nameID, Matrix4x4 value) { values[nameID] = value; }

        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }

        // Nothing to draw with: no pass is activated.
        public bool SetPass(int pass) { return false; }
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void SetFloat(int nameID, float value) { values[nameID] = value; }
        public void AddFloatProperty(int nameID, float value) { values[nameID] = value; }
    }
}
