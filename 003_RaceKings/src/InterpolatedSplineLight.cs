/*
 * Holds one directional light sample along the spline (direction, colour and specular) and blends
 * two samples.
 */
using UnityEngine;

public struct InterpolatedSplineLight
{
    public Vector3 Dir;
    public Color Color;
    public float Specular;

    public static InterpolatedSplineLight Default()
    {
        return new InterpolatedSplineLight()
        {
            Dir = Vector3.zero,
            Color = Color.clear,
            Specular = 0.0f,
        };
    }

    /// <summary>
    /// Lerp clamps t to 0..1. The direction is renormalised after blending, so opposite directions
    /// at t = 0.5 give a zero vector.
    /// </summary>
    public static InterpolatedSplineLight Interpolate(InterpolatedSplineLight il1, InterpolatedSplineLight il2, float t)
    {
        return new InterpolatedSplineLight()
        {
            Dir = Vector3.Lerp(il1.Dir, il2.Dir, t).normalized,
            Color = Color.Lerp(il1.Color, il2.Color, t),
            Specular = Mathf.Lerp(il1.Specular, il2.Specular, t),
        };
    }
}
