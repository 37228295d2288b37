// Stand-in for Unity's UnityEngine.Texture3D (no Unity here): holds its size and format, draws nothing.
namespace UnityEngine
{
    public sealed class Texture3D : Texture
    {
        public Texture3D(int width, int height, int depth, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; private set; }

        public TextureFormat format { get; private set; }
    }
}
