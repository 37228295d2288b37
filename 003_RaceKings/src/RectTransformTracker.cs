/*
 * Caches a RectTransform's world-space size and centre, recomputed only when Update is called,
 * reusing one four-slot corner array.
 */
using UnityEngine;

public class RectTransformTracker
{
    private RectTransform Target;

    private Vector3[] Corners;

    public RectTransformTracker(RectTransform target)
    {
        Target = target;
        Corners = new Vector3[4];
    }

    public Vector2 WorldSize { get; private set; }

    public Vector2 WorldCentre { get; private set; }

    public void Update()
    {
        // GetWorldCorners returns in this order:
        //
        // 1 UpperLeft    2 UpperRight
        // 0 LowerLeft    3 LowerRight
        Target.GetWorldCorners(Corners);
        var lowerLeft = Corners[0];
        var upperRight = Corners[2];
        // Opposite corners give both values: lower-left (0,0) and upper-right (4,2) yield size
        // (4,2) and centre (2,1).
        WorldSize = new Vector2(upperRight.x - lowerLeft.x, upperRight.y - lowerLeft.y);
        WorldCentre = (Vector2) ((lowerLeft + upperRight) / 2f);
    }
}
