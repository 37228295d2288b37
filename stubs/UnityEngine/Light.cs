// Stand-in for Unity's UnityEngine.Light and LightType (no Unity here): a light holds its settings and lights nothing.
using System.Linq;

namespace UnityEngine
{
    public enum LightType { Directional = 1, Point = 2 }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public float intensity { get; set; } = 1f;
        internal int cullingMask = -1;

        // The active, enabled lights of that type that reach the layer.
        public static Light[] GetLights(LightType type, int layer)
        {
            return FindObjectsOfType<Light>().Where(l => l.type == type && l.enabled && (l.cullingMask & (1 << layer)) != 0).ToArray();
        }
    }
}
