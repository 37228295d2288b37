/*
 * Float helpers: speed unit conversion, unclamped interpolation, shifting an angle or a looped
 * spline distance to whichever side lies nearest a target, packing a plane into a Vector4, and
 * rounding up to a power of two.
 */
using UnityEngine;

public static class MathUtils
{
  public static float MS2MPH = 2.23693629f;
  public static float MPH2MS = 1 / MS2MPH;

  //Lerp without clamping between the two values
  public static float UnlimitedLerp(float from, float to, float t)
  {
    float diff = to - from;

    return from + diff * t;
  }

  public static float EnsureAngleWithin180Degrees(float angleToUpdate, float targetAngle)
  {
    // Shifts by one full turn at most: with angle 10 and target 350 the gap is 340, over 180, so
    // 370 is returned, which is 20 below the target.
    if (targetAngle - angleToUpdate > 180f)
    {
      return angleToUpdate + 360f;
    }
    else if (targetAngle - angleToUpdate < -180f)
    {
      return angleToUpdate - 360f;
    }

    return angleToUpdate;
  }

  public static float NormaliseSplineDistance(float distanceToUpdate, float targetDistance, float splineLength)
  {
    float halfTrackLength = splineLength * 0.5f;

    if (targetDistance - distanceToUpdate > halfTrackLength)
    {
      return distanceToUpdate + splineLength;
    }
    else if (targetDistance - distanceToUpdate < -halfTrackLength)
    {
      return distanceToUpdate - splineLength;
    }

    return distanceToUpdate;
  }

  public static Vector4 PlaneToVector4(Plane p)
  {
    return new Vector4(p.normal.x, p.normal.y, p.normal.z, p.distance);
  }

  public static Vector4 PlaneToVector4(Vector3 normal, Vector3 point)
  {
    return new Vector4(normal.x, normal.y, normal.z, Vector3.Dot(-point, normal));
  }

  public static int NextPowerOf2(int val)
  {
    int res = Mathf.ClosestPowerOfTwo(val);

    // ClosestPowerOfTwo may round down: for 5 it gives 4, which is below 5, so 8 is returned.
    if (res < val)
    {
      res = res * 2;
    }

    return res;
  }
}
