/*
 * Base for components placed at a distance along a CurvySpline. Each query returns a neutral value
 * when no spline is set or it has zero length.
 */
using UnityEngine;

public class SplineMarker : MonoBehaviour
{
    public CurvySpline Spline;
    public float Distance;

    public Vector3 Position()
    {
        if (Spline != null && Spline.Length != 0)
            return Spline.InterpolateByDistance(Distance);

        return Vector3.zero;
    }

    public Quaternion Orientation()
    {
        if (Spline != null && Spline.Length != 0)
            return Spline.GetOrientationFast(Spline.DistanceToTF(Distance));

        return Quaternion.identity;
    }

    public Vector3 Tangent()
    {
        if (Spline != null && Spline.Length != 0)
            return Spline.GetTangentByDistanceFast(Distance);

        return Vector3.zero;
    }

    public Vector3 Right()
    {
        if (Spline != null && Spline.Length != 0)
        {
            var tangent = Tangent();
            // Rotates the tangent 90 degrees about the vertical in the ground plane, dropping any
            // height: tangent (0,0,1) gives (1,0,0).
            return new Vector3(tangent.z, 0f, -tangent.x);
        }

        return Vector3.zero;
    }

    public void ModSplineDistance()
    {
        if (Spline != null && Spline.Length != 0)
            Distance = (Distance + Spline.Length) % Spline.Length;
    }
}
