/*
 * Spline marker carrying one lighting key: up to three lights, an ambient colour and a smoke
 * brightness.
 */
using UnityEngine;

public class SplineLightingNode : SplineMarker
{
    public SplineLight Light1;
    public SplineLight Light2;
    public SplineLight Light3;
    public Color AmbientColor = Color.black;
    public float SmokeBrightness = 1f;
}
