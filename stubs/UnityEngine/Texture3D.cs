// Stand-in for Unity's UnityEngine.Texture3D (no Unity here): holds its size and format, draws nothing.
namespace UnityEngine
{
    public sealed class Texture3D : Texture
    {
        public int depth { get; private set; }

        public TextureFormat format { get; private set; }
    }
}
