/*
 * A bitmap font read from the TinyFont texture resource, laid out as a grid of 32 columns by 4
 * rows holding character codes 0 to 127. The static constructor unpacks it into one bool per
 * pixel, glyph by glyph, so the bits for character n start at n*CharWidth*CharHeight. The Render
 * overloads place characters CharWidth apart, stopping at a NUL, and CopyChar paints each glyph
 * pixel with fg or bg through Set or Blend. Overloads without a bg argument use Color.clear.
 */
using UnityEngine;

public static class TinyFont
{
    private const int CharColumns = 32;
    private const int CharRows = 4;

    static TinyFont()
    {
        var tinyFontTexture = (Texture2D)Resources.Load("TinyFont");

        int xa = tinyFontTexture.width;
        int ya = tinyFontTexture.height;

        // The cell size comes from the texture size: a 128x24 texture gives 4x6 glyphs.
        CharWidth = xa / CharColumns;
        CharHeight = ya / CharRows;

        var pixels = tinyFontTexture.GetPixels32();
        CharData = new bool[xa * ya];

        int i = 0;
        for (int n = 0; n < 128; ++n)
        {
            int x = n % CharColumns * CharWidth;
            // Texture rows count from the bottom, so y is the top pixel row of the glyph's cell.
            // With 4x6 glyphs in a 24-high texture, n = 33 starts at x 4 and y 24 - 6 - 1 = 17.
            int y = ya - n / CharColumns * CharHeight - 1; // Reverse order of rows

            // Each glyph is stored top row first, left to right, which is the order CopyChar reads
            // it back.
            for (int j = y; j > y - CharHeight; --j)
            {
                for (int c = x; c < x + CharWidth; ++c)
                {
                    Color32 pixel = pixels[j * xa + c];
                    // Pixels with alpha above 127 count as ink; all others are background.
                    CharData[i] = (pixel.a > 127);
                    ++i;
                }
            }
        }
    }

    public static int CharWidth { get; private set; }
    public static int CharHeight { get; private set; }

    private static bool[] CharData;

    // Used by ProfilerReporter

    public static void Render(PixelRegion pixels, char ch, int x, int y, Color fg, bool blend = false)
    {
        CopyChar(pixels, ch, x, y, fg, Color.clear, blend);
    }

    public static void Render(PixelRegion pixels, char ch, int x, int y, Color fg, Color bg, bool blend = false)
    {
        CopyChar(pixels, ch, x, y, fg, bg, blend);
    }

    public static void Render(PixelRegion pixels, char[] text, int x, int y, Color fg, bool blend = false)
    {
        Render(pixels, text, x, y, fg, Color.clear, blend);
    }

    public static void Render(PixelRegion pixels, char[] text, int x, int y, Color fg, Color bg, bool blend = false)
    {
        int length = text.Length;
        for (int i = 0; i < length; ++i)
        {
            var ch = text[i];
            // A NUL ends the text early, so a partly filled char buffer can be drawn as is.
            if (ch == 0)
            {
                break;
            }

            CopyChar(pixels, ch, x, y, fg, bg, blend);
            x += CharWidth;
        }
    }

    public static void Render(PixelRegion pixels, string text, int x, int y, Color fg, bool blend = false)
    {
        Render(pixels, text, x, y, fg, Color.clear, blend);
    }

    public static void Render(PixelRegion pixels, string text, int x, int y, Color fg, Color bg, bool blend = false)
    {
        int length = text.Length;
        for (int i = 0; i < length; ++i)
        {
            var ch = text[i];
            if (ch == 0)
            {
                break;
            }

            CopyChar(pixels, ch, x, y, fg, bg, blend);
            x += CharWidth;
        }
    }

    private static void CopyChar(PixelRegion pixels, char ch, int x, int y, Color fg, Color bg, bool blend = false)
    {
        // Characters outside 32 to 127 are logged and skipped. The Render loops still advance x,
        // so they leave a gap.
        if (ch < 32 || ch > 127)
        {
            Debug.LogError("Attempting to render character {0} outside printable ASCII range", (int)ch);
            return;
        }

        // Reads the glyph bits in stored order, starting at the glyph's top row (y + CharHeight -
        // 1) and working down. With 4x6 glyphs, 'A' (65) starts at bit 1560.
        int i = ch * CharWidth * CharHeight;
        for (int j = y + CharHeight - 1; j >= y; --j)
        {
            for (int c = x; c < x + CharWidth; ++c)
            {
                var colour = CharData[i] ? fg : bg;
                // When blending with a clear bg, the background pixels leave the region unchanged
                // and only the ink is drawn over it.
                if (blend)
                {
                    pixels.Blend(c, j, colour);
                }
                else
                {
                    pixels.Set(c, j, colour);
                }
                ++i;
            }
        }
    }
}
