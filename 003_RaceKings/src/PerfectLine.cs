/*
 * Builds one ground-hugging ribbon mesh along the whole spline, offset sideways into the car's
 * lane. Inside drift zones, its two edges mark where the rear wheel would be at the start and end
 * of the perfect angle band, and those vertices are yellow. Outside zones, both edges collapse
 * onto the lane centre and are coloured clear. Create instantiates the prefab, then Init caches
 * the spline data and calls CreateMesh, so CreateMesh needs Init to have run first.
 */
using System;
using UnityEngine;

public class PerfectLine : MonoBehaviour
{
    /// <summary>
    /// Height above each point from which the downward ground ray starts.
    /// </summary>
    public float RaycastOffset = 1;
    /// <summary>
    /// Lift above the hit point so the ribbon sits just over the road surface.
    /// </summary>
    public float FloorOffset = 0.05f;
    public float SegmentLength = 1.5f;
    public float Width = 0.15f;
    public float Tiling = 0.8f;

    private Mesh Line;
    private CurvySpline Spline;
    private DriftZones DriftZones;
    private TrackWidths TrackWidths;
    private Vector3 LeftWheelOffset;
    private Vector3 RightWheelOffset;
    private float PerfectStartOffset;
    private float PerfectEndOffset;
    private float SplineOffsetScale;

    public static PerfectLine Create(CarController car, GameObject parent)
    {
        UnityEngine.Object prefab = Resources.Load("PerfectLine");

        GameObject go = UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
        go.transform.parent = parent.transform;
        // The prefab must carry both a PerfectLine and a MeshFilter component.
        PerfectLine line = go.GetComponent<PerfectLine>();

        line.Init(car);

        return line;

    }

    private void Init(CarController car)
    {
        Spline = car.SplineData.Spline;
        DriftZones = car.SplineData.DriftZones;
        TrackWidths = car.SplineData.TrackWidths;

        // Rear-left wheel position relative to the car's spline anchor. The right-wheel offset
        // mirrors it across x.
        LeftWheelOffset = RightWheelOffset = car.Physics.WheelColliders[CarWheel.RearLeft].transform.localPosition - car.LocalSplineAnchor;
        RightWheelOffset.x *= -1.0f;

        PerfectStartOffset = car.Upgrades.DriftZoneGreatAngleStart;
        PerfectEndOffset = car.Upgrades.DriftZonePerfectAngleEnd;

        // The band that CreateMesh uses spans 7 degrees either side of the zone angle.
        PerfectStartOffset = -7;
        PerfectEndOffset = 7;

        // Left lane is -1 and right lane is +1, each times the track width. Any other lane stays
        // on the spline centre.
        if (car.SplineData.Lane == CarSplineData.eLane.Left)
            SplineOffsetScale = -1;
        else if (car.SplineData.Lane == CarSplineData.eLane.Right)
            SplineOffsetScale = 1;
        else
            SplineOffsetScale = 0;

        CreateMesh();
    }

    public void CreateMesh()
    {
        // Segment length is stretched so a whole number of segments spans the spline exactly. For
        // example, length 1000 and SegmentLength 1.5 give 666 segments of about 1.5015.
        int segmentNum = (int)(Spline.Length / SegmentLength);
        float segmentLen = (Spline.Length / segmentNum);

        // Each row has a left and a right vertex. There are segmentNum+1 rows, and each segment
        // between two rows is two triangles.
        Vector3[] vertices = new Vector3[(segmentNum + 1) * 2];
        Vector2[] uv = new Vector2[(segmentNum + 1) * 2];
        Color32[] colors = new Color32[(segmentNum + 1) * 2];
        int[] triangles = new int[segmentNum * 6];

        float lastD = 0.0f;
        float d = 0.0f;
        float uvV = 0;

        for (int i = 0; i < segmentNum + 1; ++i)
        {
            float offset = TrackWidths.GetWidth(d) * SplineOffsetScale;

            Vector3 tangent = Spline.GetTangentByDistanceFast(d);
            Vector3 perpendicular = new Vector3(tangent.z, 0, -tangent.x); // 2D rotation perpendicular in +- orthogonal direction

            Vector3 lineCenter = Spline.InterpolateByDistance(d) + perpendicular * offset;
            Vector3 lineLeft = lineCenter;
            Vector3 lineRight = lineCenter;
            DriftZone driftZone = DriftZones.GetDriftZone(d);
            if (driftZone != null)
            {
                DriftZoneData data = driftZone.GetDriftZoneData(d);
                float heading = Mathf.Atan2(tangent.x, tangent.z) * Mathf.Rad2Deg;

                float perfectAngleStart = heading + data.Angle + PerfectStartOffset;
                float perfectAngleEnd = heading + data.Angle + PerfectEndOffset;

                // Positive zone angles use the right wheel, others the left. The start angle sets
                // the right edge and the end angle sets the left edge.
                if (data.Angle > 0)
                {
                    lineRight += Quaternion.Euler(0, perfectAngleStart, 0) * RightWheelOffset;
                    lineLeft += Quaternion.Euler(0, perfectAngleEnd, 0) * RightWheelOffset;
                }
                else
                {
                    lineRight += Quaternion.Euler(0, perfectAngleStart, 0) * LeftWheelOffset;
                    lineLeft += Quaternion.Euler(0, perfectAngleEnd, 0) * LeftWheelOffset;
                }
            }

            lineLeft = GetPos(lineLeft);
            lineRight = GetPos(lineRight);

            vertices[i * 2] = lineLeft;
            vertices[i * 2 + 1] = lineRight;

            // U spans only 0 to 0.5 across the ribbon.
            float uvXLeft = 0;
            float uvXRight = 0.5f;

            uv[i * 2 + 0] = new Vector2(uvXLeft, uvV);
            uv[i * 2 + 1] = new Vector2(uvXRight, uvV);

            Color32 color = (driftZone != null ? Color.yellow : Color.clear);
            colors[i * 2 + 0] = color;
            colors[i * 2 + 1] = color;

            if (i < segmentNum)
            {
                // Row i holds vertices v and v+1, and row i+1 holds v+2 and v+3. For example, i =
                // 0 gives triangles (1,0,2) and (2,3,1).
                int t = i * 6;
                int v = i * 2;

                triangles[t + 0] = v + 1;
                triangles[t + 1] = v + 0;
                triangles[t + 2] = v + 2;

                triangles[t + 3] = v + 2;
                triangles[t + 4] = v + 3;
                triangles[t + 5] = v + 1;
            }

            lastD = d;
            d += segmentLen;

            // V grows by segment length times Tiling per row. For example, 1.5 times 0.8 gives
            // 1.2.
            float diffD = d - lastD;
            uvV = uvV + diffD * Tiling;
        }

        Line = new Mesh();
        Line.vertices = vertices;
        Line.uv = uv;
        Line.colors32 = colors;
        Line.triangles = triangles;

        Line.RecalculateBounds();

        MeshFilter filter = gameObject.GetComponent<MeshFilter>();
        filter.mesh = Line;
    }

    /// <summary>
    /// Snaps to the first surface within 20 units below the raised point, then lifts by
    /// FloorOffset. If nothing is hit, the point stays at RaycastOffset above the spline point.
    /// </summary>
    private Vector3 GetPos(Vector3 splinePos)
    {
        Vector3 pos = splinePos + Vector3.up * RaycastOffset;

        RaycastHit hit;
        bool isHit = Physics.Raycast(pos, -Vector3.up, out hit, 20);
        if (isHit)
        {
            pos = hit.point;
        }

        pos += Vector3.up * FloorOffset;

        return pos;
    }
}
