// Stand-in for Unity's UnityEngine.LayerMask (no Unity here): Unity's built-in layers only, the game's own layers are not defined.
namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] s_BuiltinLayers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        int m_Mask;

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < s_BuiltinLayers.Length; i++)
                if (s_BuiltinLayers[i] != null && s_BuiltinLayers[i] == layerName) return i;
            return -1;
        }
    }
}
