/*
 * Each frame, samples spline lighting and the active reflection cubemaps at the car body's centre
 * and hands both to the car's visuals.
 */
using UnityEngine;

public class CarSplineLightSetup : MonoBehaviour
{
    public CarVisuals Visuals;
    public SplineLightingNode LightNode;

    private void Update()
    {
        var interpolatedLightingNode = SplineLighting.GetLighting(LightNode, Visuals.GetVisualBodyCentre());

        ReflectionCubemaps.Load();
        var activeReflectionCubemaps = ReflectionCubemaps.GetActiveReflections(Visuals.GetVisualBodyCentre());

        Visuals.UpdateLighting(interpolatedLightingNode, activeReflectionCubemaps);
    }
}
