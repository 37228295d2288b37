/*
 * Marks a drift zone along a spline as a MonoBehaviour. It holds segments, each with a distance
 * and an angle, plus settings for handbrake signs, the handbrake line and apex speeds.
 * GetDriftZoneData turns a distance along the spline into a data record whose angle is
 * interpolated linearly between the two segments that bracket that distance.
 */
using UnityEngine;

public class DriftZone : MonoBehaviour
{
    public enum eHandbrakeSign
    {
        LEFT_TIGHT,
        LEFT_MEDIUM,
        LEFT_LONG,
        RIGHT_TIGHT,
        RIGHT_MEDIUM,
        RIGHT_LONG,
        NONE,
        /// <summary>
        /// These aliases share the values of the tight variants, 0 and 3.
        /// </summary>
        LEFT = LEFT_TIGHT,
        RIGHT = RIGHT_TIGHT
    };

    public static bool RenderGUI = true;
    public static float GUISegmentWidth = 2.5f;

    public eHandbrakeSign HandbrakeSign = eHandbrakeSign.NONE;
    public float HandbrakeSignSwitchOnDist = 0;
    public float HandbrakePerfectLineOffset { get; set; }
    public float HandbrakePerfectLineVisualSplineDist { get; set; }

    public Vector2 HandbrakeSignLeftOffset = new Vector2(-4.0f, 1.25f);
    public Vector2 HandbrakeSignRightOffset = new Vector2(4.0f, 1.25f);

    public float HandbrakeLineHeightOffset = 0.085f;
    public DriftZoneSegment[] Segments = new DriftZoneSegment[2];

    public CurvySpline Spline;

    public Renderer HandbrakeLine { get; set; }
    public Renderer HandbrakeGantry { get; set; }
    public Renderer HandbrakeSignLeft { get; set; }
    public Renderer HandbrakeSignRight { get; set; }

    public float HandbrakePerfectLineFirstCornerOffset { get; set; }
    public float HandbrakeLineFirstCornerHeightOffset = 0.085f;
    public Vector3 HandbrakeFirstCornerRenderOffset { get; set; }

    public float ApexOffset = 5;
    public float ApexSpeed = 30; // speed at which entrance speed and exit speed are linked
    public float ApexMaxEntrySpeed = 100;
    public float ApexMaxExitSpeed = 100;

    public DriftZoneSegment FirstSegment
    {
        get { return Segments[0]; }
    }

    public DriftZoneSegment LastSegment
    {
        // With the default two-element array, FirstSegment and LastSegment are segments 0 and 1.
        get { return Segments[Segments.Length - 1]; }
    }

    public DriftZoneData GetDriftZoneData(float dist)
    {
        var data = new DriftZoneData();


        // Seek to the index of the spline we're near
        for (var i = 1; i < Segments.Length; ++i)
        {
            // Segments must be in ascending Distance order, because the first segment past dist
            // closes the bracket. For example, segments at 10 and 30 with angles 0 and 40 and a
            // dist of 20 give lerp 0.5 and an angle of 20. Mathf.Lerp clamps, so a dist before the
            // first segment gives the first segment's angle. A dist at or past the last segment
            // leaves Angle at its default.
            if (dist < Segments[i].Distance)
            {
                var oldDistance = Segments[i - 1].Distance;
                var lerp = (dist - oldDistance) / (Segments[i].Distance - oldDistance);
                data.Angle = Mathf.Lerp(Segments[i - 1].Angle, Segments[i].Angle, lerp);

                break;
            }
        }

        return data;
    }

}
