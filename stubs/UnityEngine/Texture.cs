// Stand-in for Unity's textures (UnityEngine.Texture, Texture2D, RenderTexture, Cubemap and their enums): Texture2D keeps a real pixel array; nothing is uploaded to a GPU.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum FilterMode { Point = 0, Bilinear = 1 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

    public class Texture : Object
    {
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;

        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
    }

    public sealed class Texture2D : Texture
    {
        private Color[] pixels;
        private readonly bool mipChain;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = Math.Max(0, width);
            this.height = Math.Max(0, height);
            this.format = format;
            mipChain = mipmap;
            pixels = new Color[this.width * this.height];
        }

        public TextureFormat format { get; private set; }
        public int mipmapCount
        {
            get
            {
                if (!mipChain) return 1;
                int n = 1;
                for (int s = Math.Max(width, height); s > 1; s >>= 1) n++;
                return n;
            }
        }

        public Color GetPixel(int x, int y)
        {
            if (width == 0 || height == 0) return new Color(0, 0, 0, 0);
            x = wrapMode == TextureWrapMode.Clamp ? Math.Clamp(x, 0, width - 1) : ((x % width) + width) % width;
            y = wrapMode == TextureWrapMode.Clamp ? Math.Clamp(y, 0, height - 1) : ((y % height) + height) % height;
            return pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            pixels[y * width + x] = color;
        }

        public Color[] GetPixels() { return (Color[])pixels.Clone(); }

        // Unity's Resize keeps the format and leaves the pixels undefined: here they start clear.
        public bool Resize(int width, int height)
        {
            this.width = Math.Max(0, width);
            this.height = Math.Max(0, height);
            pixels = new Color[this.width * this.height];
            return true;
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (x < 0 || y < 0 || x + blockWidth > width || y + blockHeight > height || colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("Texture2D.SetPixels: block is outside the texture or the array is too small");
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(colors, j * blockWidth, pixels, (y + j) * width + x, blockWidth);
        }

        public Color32[] GetPixels32() { return GetPixels32(0); }

        // Mip levels are made on request: box-filtered halvings of the base level.
        public Color32[] GetPixels32(int miplevel)
        {
            Color[] level = pixels;
            int lw = width, lh = height;
            for (int m = 0; m < miplevel; m++)
            {
                int nw = Math.Max(1, lw >> 1), nh = Math.Max(1, lh >> 1);
                var next = new Color[nw * nh];
                for (int y = 0; y < nh; y++)
                    for (int x = 0; x < nw; x++)
                    {
                        float r = 0, g = 0, b = 0, a = 0; int n = 0;
                        for (int dy = 0; dy < 2; dy++)
                            for (int dx = 0; dx < 2; dx++)
                            {
                                int sx = Math.Min(lw - 1, x * 2 + dx), sy = Math.Min(lh - 1, y * 2 + dy);
                                if (lw == 0 || lh == 0) continue;
                                Color c = level[sy * lw + sx];
                                r += c.r; g += c.g; b += c.b; a += c.a; n++;
                            }
                        next[y * nw + x] = n == 0 ? new Color(0, 0, 0, 0) : new Color(r / n, g / n, b / n, a / n);
                    }
                level = next; lw = nw; lh = nh;
            }
            var result = new Color32[level.Length];
            for (int i = 0; i < level.Length; i++)
                result[i] = level[i];
            return result;
        }

        // Nothing is rendered here, so the screen/render target reads back as transparent black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            int rw = (int)source.width, rh = (int)source.height;
            for (int y = 0; y < rh; y++)
                for (int x = 0; x < rw; x++)
                    SetPixel(destX + x, destY + y, new Color(0, 0, 0, 0));
        }

        public void Apply() { }
        public void Apply(bool updateMipmaps) { }

        public byte[] EncodeToPNG() { return Png.Encode(width, height, pixels); }

        // There is no JPEG encoder here: the encoding comes back empty.
        public byte[] EncodeToJPG(int quality) { return new byte[0]; }

        // Reads 8-bit RGB/RGBA PNGs (what EncodeToPNG writes); anything else fails and leaves the texture as it was.
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            int nw, nh;
            Color[] loaded = Png.Decode(data, out nw, out nh);
            if (loaded == null) return false;
            width = nw; height = nh; pixels = loaded;
            format = TextureFormat.ARGB32;
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> Pool = new List<RenderTexture>();

        private RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            RenderTexture rt = Pool.Find(t => t != null && t.width == width && t.height == height && t.depth == depthBuffer && t.format == format);
            if (rt != null)
            {
                Pool.Remove(rt);
                return rt;
            }
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !Pool.Contains(temp))
                Pool.Add(temp);
        }
    }

    public sealed class Cubemap : Texture
    {
        public Cubemap(int width, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = width;
            this.format = format;
        }

        public TextureFormat format { get; private set; }
    }
}
