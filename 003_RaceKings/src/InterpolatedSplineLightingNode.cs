/*
 * Holds one lighting sample along the spline: ambient colour, smoke brightness and three lights.
 */
using UnityEngine;

public struct InterpolatedSplineLightingNode
{
    public Color AmbientColor;
    public float SmokeBrightness;
    public InterpolatedSplineLight Light1;
    public InterpolatedSplineLight Light2;
    public InterpolatedSplineLight Light3;

    /// <summary>
    /// Light1 is a white light pointing straight down with zero specular. Lights 2 and 3 are off,
    /// with clear colour and zero direction.
    /// </summary>
    public static InterpolatedSplineLightingNode Default()
    {
        InterpolatedSplineLightingNode node = new InterpolatedSplineLightingNode();
        node.AmbientColor = Color.black;
        node.Light1.Dir = Vector3.down;
        node.Light1.Color = Color.white;
        node.Light2 = InterpolatedSplineLight.Default();
        node.Light3 = InterpolatedSplineLight.Default();
        node.SmokeBrightness = 1.0f;
        return node;
    }
}
