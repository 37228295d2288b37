/*
 * A PixelRegion that hands itself back to its PixelDrawer on Dispose, so a using block writes its
 * pixels into the texture and then drops it.
 */
using System;
using UnityEngine;

public class DisposableRegion : PixelRegion, IDisposable
{
    private PixelDrawer drawer;

    public DisposableRegion(PixelDrawer drawer, IntRect area) : base (area)
    {
        this.drawer = drawer;
    }

    public void Dispose()
    {
        this.drawer.ReleaseRegion(this);
    }
}
