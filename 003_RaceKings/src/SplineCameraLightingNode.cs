/*
 * Spline marker subtype with no members beyond what SplineMarker provides.
 */
using UnityEngine;


public class SplineCameraLightingNode : SplineMarker
{
}
