/*
 * Half-width of the track at a spline distance. The gizmo wraps the distance and draws a bar of
 * twice Width, spanning edge to edge.
 */
using UnityEngine;

public class TrackWidth : SplineMarker
{
    public static float Default = 2.4f;

    public float Width = Default;

    private static Color Color = new Color(2, 1, 0, 1);

    void OnDrawGizmos()
    {
        if (Spline != null)
        {
            ModSplineDistance();

            Gizmos.color = Color;

            Gizmos.matrix = Matrix4x4.TRS(Position(), Orientation(), Vector3.one);
            Gizmos.DrawCube(Vector3.zero, new Vector3(Width * 2, 0.25f, 0.25f));
        }
    }
}
