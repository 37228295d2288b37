/*
 * Looks up the track half-width at any spline distance by linearly blending the two TrackWidth
 * markers around it. It uses the same sorted search and lap wrap as the spline lighting.
 */
using System;
using UnityEngine;


public class TrackWidths
{
    private TrackWidth[] Widths;

    public TrackWidths(GameObject parent)
    {
        Widths = parent.GetComponentsInChildren<TrackWidth>();
        Array.Sort(Widths, (TrackWidth a, TrackWidth b) => a.Distance.CompareTo(b.Distance));
    }

    public float GetWidth(float dist)
    {
        if (Widths.Length == 0)
            return TrackWidth.Default;

        if (Widths.Length == 1)
            return Widths[0].Width;

        for (int i = 0; i < Widths.Length; ++i)
        {
            // With markers at 10 (width 2) and 30 (width 4), dist 15 first passes index 1, so it
            // blends 10..30 at t 0.25, giving 2.5.
            if (dist < Widths[i].Distance)
                return InterpolateWidth((i + Widths.Length - 1) % Widths.Length, i, dist);
        }

        return InterpolateWidth(Widths.Length - 1, 0, dist);
    }

    private float InterpolateWidth(int i1, int i2, float dist)
    {
        var w1 = Widths[i1];
        var w2 = Widths[i2];

        // Markers without a shared spline fall back to the default width.
        if (w1.Spline == null || w1.Spline != w2.Spline)
            return TrackWidth.Default;

        float d1 = w1.Distance;
        float d2 = w2.Distance;
        if (d1 > d2) d1 -= w1.Spline.Length;
        if (dist > d2) dist -= w1.Spline.Length;

        float t = (dist - d1) / (d2 - d1);
        return Mathf.Lerp(w1.Width, w2.Width, t);
    }
}
