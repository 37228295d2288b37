/*
 * Keeps a point-filtered, edge-clamped ARGB32 texture and a set of PixelRegions, each owning a
 * rectangle of it and drawing into its own buffer. Dirty regions are copied into the texture when
 * they are released, or all at once when GetTexture runs Apply. Apply uploads the texture only if
 * some pixels changed since the last GetTexture. GetTexture then moves the per-frame counters and
 * tick totals into the Last* properties and zeroes them. Regions and SetPixelsDelegates are
 * parallel lists that GetRegion and ReleaseRegion keep index-aligned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PixelDrawer
{
    public PixelDrawer(int width, int height)
    {
        this.Width = width;
        this.Height = height;
        this.Texture = this.MakeTexture();
        // Built once so every Apply hands the same delegate to FrameTimer.TimeCall.
        this.TextureApplyDelegate = new Action(this.Texture.Apply);
        this.Regions = new List<PixelRegion>();
        this.SetPixelsDelegates = new List<Action<Texture2D>>();
    }

    public PixelDrawer(int width, int height, Color background)
        : this(width, height)
    {
        // Fills the whole texture through a temporary full-size region; releasing it writes the
        // pixels into the texture and unregisters it, so it is not pushed again.
        var fullImage = this.GetRegion(0, 0, width, height);
        fullImage.Fill(background);
        this.ReleaseRegion(fullImage);
    }

    public int Width { get; private set; }
    public int Height { get; private set; }
    public int LastUpdatedRegions { get; private set; }
    public int LastUpdatedPixels { get; private set; }
    public long LastSetPixelsTicks { get; private set; }
    public long LastApplyTicks { get; private set; }

    private Texture2D MakeTexture()
    {
        var texture = new Texture2D(this.Width, this.Height, TextureFormat.ARGB32, false);
        texture.filterMode = FilterMode.Point;
        texture.wrapMode = TextureWrapMode.Clamp;
        return texture;
    }

    /// <summary>
    /// The returned region is never added to Regions. Its pixels reach the texture only when
    /// Dispose calls ReleaseRegion, which then takes the unregistered path in SetPixels.
    /// </summary>
    public DisposableRegion TempRegion(int left, int bottom, int width, int height)
    {
        var area = new IntRect(left, bottom, width, height);
        return new DisposableRegion(this, area);
    }

    public PixelRegion GetRegion(int left, int bottom, int width, int height)
    {
        var area = new IntRect(left, bottom, width, height);
        var region = new PixelRegion(area);
        this.Regions.Add(region);
        // Stored at the same index as the region, so SetPixels can find the cached delegate
        // through Regions.IndexOf.
        this.SetPixelsDelegates.Add(region.SetPixels);
        return region;
    }

    public void ReleaseRegion(PixelRegion region)
    {
        // Flushes any pending drawing before the region is forgotten; a clean region writes
        // nothing.
        this.SetPixels(region);

        // The index advances only when nothing was removed, so every entry equal to region is
        // removed from both lists in step, duplicates included.
        for (int i = 0; i < this.Regions.Count; )
        {
            if (this.Regions[i] == region)
            {
                this.Regions.RemoveAt(i);
                this.SetPixelsDelegates.RemoveAt(i);
            }
            else
            {
                ++i;
            }
        }
    }

    private void SetPixels(PixelRegion region)
    {
        if (region.Dirty)
        {
            int i = this.Regions.IndexOf(region);
            if (i >= 0)
            {
                // A registered region uses its cached delegate. A region not in the list, such as
                // one from TempRegion, is timed through a delegate made on the spot.
                this.SetPixelsTicks += FrameTimer.TimeCall(this.SetPixelsDelegates[i], this.Texture);
            }
            else
            {
                this.SetPixelsTicks += FrameTimer.TimeCall<Texture2D>(region.SetPixels, this.Texture);
            }
            // These totals also count writes made by ReleaseRegion, and they keep growing until
            // GetTexture moves them into the Last* properties.
            this.UpdatedRegions++;
            this.UpdatedPixels += region.Width * region.Height;
        }
    }

    private long Apply()
    {
        for (int i = 0; i < this.Regions.Count; ++i)
        {
            this.SetPixels(this.Regions[i]);
        }
        // Skips the texture upload when no region has been written since the last GetTexture; 0
        // ticks are then reported.
        if (this.UpdatedPixels > 0)
        {
            return FrameTimer.TimeCall(this.TextureApplyDelegate);
        }
        return 0;
    }

    public void Reset()
    {
        this.LastApplyTicks = 0;
        this.LastSetPixelsTicks = 0;
        this.LastUpdatedRegions = 0;
        this.LastUpdatedPixels = 0;
    }

    public Texture2D GetTexture()
    {
        this.LastApplyTicks = this.Apply();
        this.LastSetPixelsTicks = this.SetPixelsTicks;
        this.LastUpdatedRegions = this.UpdatedRegions;
        this.LastUpdatedPixels = this.UpdatedPixels;

        // Zeroed so the next GetTexture reports only what happened after this one.
        this.SetPixelsTicks = 0;
        this.UpdatedRegions = 0;
        this.UpdatedPixels = 0;
        return this.Texture;
    }

    private Texture2D Texture;
    private Action TextureApplyDelegate;
    private List<PixelRegion> Regions;
    private int UpdatedRegions, UpdatedPixels;
    private long SetPixelsTicks;
    private List<Action<Texture2D>> SetPixelsDelegates;
}
