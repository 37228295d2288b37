/*
 * Holds a car's link to the track spline and related track data. Init uses the start line's spline
 * when a start line is given, otherwise the passed spline. It refreshes that spline and stores the
 * lane, drift zones and track widths. SetupLighting reads Spline, so it must follow Init. Distance
 * queries wrap around the spline length through ModSplineDist.
 */
using UnityEngine;

public class CarSplineData : MonoBehaviour
{
    public enum eLane
    {
        None,
        Centre,
        Left,
        Right,
        /// <summary>
        /// AUTO shares None's value, so the two compare equal.
        /// </summary>
        AUTO = None
    }

    public const float SplineSmoothSampleOffset = 2.0f;

    public DriftZones DriftZones = null;
    public TrackWidths TrackWidths = null;
    public SplineLighting Lighting = null;

    public eLane Lane { get; set; }
    public CurvySpline Spline { get; set; }
    public StartLine StartLine { get; set; }

    public void Init(CurvySpline spline, StartLine startLine, eLane lane, DriftZones driftZones, TrackWidths trackWidths)
    {
        this.StartLine = startLine;

        if (this.StartLine != null)
        {
            // Setup based on defined startline spline
            this.Spline = startLine.Spline;
            if (this.Spline == null)
            {
                Debug.LogError("Spline in startline is null!");
                // Returning here leaves Lane, DriftZones and TrackWidths at whatever they held
                // before.
                return;
            }
        }
        else
        {
            // Setup car on centre spline
            this.Spline = spline;
            if (this.Spline == null)
            {
                Debug.LogError("Spline passed in to Init() is null!");
                return;
            }
        }

        Spline.RefreshImmediately();

        this.Lane = lane;
        this.DriftZones = driftZones;
        this.TrackWidths = trackWidths;
    }

    public void SetupLighting(GameObject trackRoot)
    {
        Lighting = new SplineLighting(Spline, trackRoot);
    }

    /// <summary>
    /// Copies oldSpline with each control point shifted sideways by the track width at that point,
    /// along the segment's local x axis at its start. Mirror true shifts toward positive x and
    /// false toward negative x. User values are copied per point, and the result is refreshed
    /// before return.
    /// </summary>
    CurvySpline CreateOffsetSpline(CurvySpline oldSpline, bool mirror)
    {
        CurvySpline newSpline = CurvySpline.Create(oldSpline);

        for (int k = 0; k < oldSpline.ControlPoints.Count; k++)
        {
            CurvySplineSegment oldSegment = oldSpline.Segments[k];

            CurvySplineSegment newSegment = newSpline.Add(null, false);

            Quaternion oldOrientation = oldSegment.GetOrientationFast(0);

            // Looked up by the segment's distance along the old spline, so TrackWidths must
            // already be set by Init.
            float width = TrackWidths.GetWidth(oldSegment.Distance);
            width = mirror ? width : -width;
            newSegment.Position = oldSegment.Position + (oldOrientation * new Vector3(width, 0, 0));

            for (int i = 0; i < oldSegment.UserValues.Length; i++)
            {
                newSegment.UserValues[i] = oldSegment.UserValues[i];
            }
        }

        newSpline.RefreshImmediately();

        return newSpline;
    }

    public void GetSmoothedSplineInfo(float dist, out Vector3 pos, out Vector3 look)
    {
        // Samples 2 units behind and 2 ahead, then averages the positions and slerps the tangents
        // halfway. The wrap lets a sample cross the start: dist 1 on a 1000-long spline samples
        // 999 and 3.
        float splineDist1 = ModSplineDist(dist - SplineSmoothSampleOffset);
        float localF1;
        CurvySplineSegment segment1 = Spline.TFToSegment(Spline.DistanceToTF(splineDist1), out localF1);

        Vector3 pos1 = segment1.Interpolate(localF1);
        Vector3 look1 = segment1.GetTangent(localF1);

        float splineDist2 = ModSplineDist(dist + SplineSmoothSampleOffset);
        float localF2;
        CurvySplineSegment segment2 = Spline.TFToSegment(Spline.DistanceToTF(splineDist2), out localF2);

        Vector3 pos2 = segment2.Interpolate(localF2);
        Vector3 look2 = segment2.GetTangent(localF2);

        pos = (pos1 + pos2) * 0.5f;
        look = Vector3.Slerp(look1, look2, 0.5f);
    }

    public float ModSplineDist(float dist)
    {
        if (Spline == null)
        {
            Debug.LogWarning("Spline is null!");
            return 0;
        }

        // Adding Length first lets small negatives wrap: with Length 1000, -2 gives 998 and 1001
        // gives 1. Results stay in [0, Length) only for dist at or above -Length, since C# % keeps
        // the dividend's sign.
        return (dist + Spline.Length) % Spline.Length;
    }
}
