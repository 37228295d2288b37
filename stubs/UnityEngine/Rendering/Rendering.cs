// Stand-in for Unity's UnityEngine.Rendering enums (no Unity here): the values the game names.
namespace UnityEngine.Rendering
{
    public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }

    public enum ShadowCastingMode { Off = 0, On = 1 }

    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1 }

    public enum PassType { Normal = 0, ForwardBase = 4 }
}
