/*
 * Holds a CPU-side colour buffer for one rectangle of a texture, addressed in local coordinates
 * with (0,0) at the rectangle's bottom-left. Set, Blend and Fill silently drop writes outside the
 * rectangle, while Get logs an error and returns clear. Any accepted write marks the region Dirty,
 * and it stays Dirty until SetPixels copies the buffer into a texture at the rectangle's
 * Left/Bottom offset. The Text overloads pass the region to TinyFont, which draws through Set or
 * Blend.
 */
using UnityEngine;

public class PixelRegion
{
    public PixelRegion(IntRect area)
    {
        this.Area = area;
        // Row-major from the bottom row. A 4x3 area needs 12 entries, and pixel (1,2) lives at
        // index 2*4+1 = 9.
        this.Pixels = new Color[this.Area.Width * this.Area.Height];
    }

    public int Width { get { return this.Area.Width; } }
    public int Height { get { return this.Area.Height; } }
    public bool Dirty { get; private set; }

    private bool Valid(int x, int y)
    {
        if (x < 0 || x >= this.Area.Width || y < 0 || y >= this.Area.Height)
        {
            return false;
        }

        return true;
    }

    public Color Get(int x, int y)
    {
        if (!this.Valid(x, y))
        {
            Debug.LogError("Pixel ({0}, {1}) outside range (0, 0) to ({2}, {3})", x, y, this.Area.Width - 1, this.Area.Height - 1);
            return Color.clear;
        }
        return this.Pixels[y * this.Area.Width + x];
    }

    public void Set(int x, int y, Color colour)
    {
        if (this.Valid(x, y))
        {
            this.Pixels[y * this.Area.Width + x] = colour;
            this.Dirty = true;
        }
    }

    public void Blend(int x, int y, Color src)
    {
        if (this.Valid(x, y))
        {
            // Calculation from http://answers.unity3d.com/questions/299386/c-texture-overlay-blend-modes-from-photoshop.html

            int i = y * this.Area.Width + x;
            Color dest = this.Pixels[i];
            // Uses t = 1 - src.a, so an opaque source replaces dest and a fully transparent one
            // keeps dest. The alpha becomes src.a + dest.a*(1 - src.a): src.a 0.5 over dest.a 0.25
            // gives 0.625.
            Color result = Color.Lerp(src, dest, 1f - src.a);
            result.a = (1f - dest.a) * src.a + dest.a;
            this.Pixels[i] = result;
            this.Dirty = true;
        }
    }

    /// <summary>
    /// The rectangle is in local coordinates, and any part outside the region is clipped by Set's
    /// range check.
    /// </summary>
    public void Fill(IntRect rect, Color colour)
    {
        int left = rect.Left;
        int right = left + rect.Width;
        int bottom = rect.Bottom;
        int top = bottom + rect.Height;

        for (int y = bottom; y < top; ++y)
        {
            for (int x = left; x < right; ++x)
            {
                this.Set(x, y, colour);
            }
        }
    }

    public void Fill(Color colour)
    {
        int width = this.Area.Width;
        int height = this.Area.Height;
        for (int y = 0; y < height; ++y)
        {
            for (int x = 0; x < width; ++x)
            {
                this.Set(x, y, colour);
            }
        }
    }

    /// <summary>
    /// Moves a block within the buffer. The source and destination rectangles must both lie inside
    /// the region, because indices are computed directly.
    /// </summary>
    public void Copy(int srcX, int srcY, int width, int height, int destX, int destY)
    {
        int xDiff = destX - srcX;
        int yDiff = destY - srcY;
        int right = srcX + width - 1;
        int top = srcY + height - 1;
        // When the destination is at or after the source on an axis, that axis is walked from its
        // far end backwards, so overlapping pixels are read before they are overwritten. Each end
        // value is one step past the last visited index, so the != test stops exactly there.
        // Example: srcX 1, destX 0, width 3 walks x = 1, 2, 3, writing each pixel one column left
        // right after reading it.
        int xStart = (srcX <= destX) ? right : srcX;
        int yStart = (srcY <= destY) ? top : srcY;
        int xEnd = (srcX <= destX) ? (srcX - 1) : (right + 1);
        int yEnd = (srcY <= destY) ? (srcY - 1) : (top + 1);
        int xStep = (srcX <= destX) ? -1 : 1;
        int yStep = (srcY <= destY) ? -1 : 1;
        int stride = this.Area.Width;
        for (int y = yStart; y != yEnd; y += yStep)
        {
            for (int x = xStart; x != xEnd; x += xStep)
            {
                Color src = this.Pixels[y * stride + x];
                this.Pixels[(y + yDiff) * stride + (x + xDiff)] = src;
            }
        }
    }

    public void Clear(Color colour)
    {
        this.Fill(colour);
    }

    public void Text(char[] text, int x, int y, Color fg, Color bg, bool blend = false)
    {
        TinyFont.Render(this, text, x, y, fg, bg, blend);
    }

    public void Text(char text, int x, int y, Color fg, Color bg, bool blend = false)
    {
        TinyFont.Render(this, text, x, y, fg, bg, blend);
    }

    public void Text(string text, int x, int y, Color fg, Color bg, bool blend = false)
    {
        TinyFont.Render(this, text, x, y, fg, bg, blend);
    }

    public void SetPixels(Texture2D texture)
    {

        // Copies the whole buffer at once, so the texture must contain the full rectangle.
        texture.SetPixels(this.Area.Left, this.Area.Bottom, this.Area.Width, this.Area.Height, this.Pixels);
        this.Dirty = false;
    }

    private IntRect Area;
    private Color[] Pixels;
}
