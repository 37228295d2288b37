/*
 * Builds one mesh of painted track lines: a left edge, centre and right edge line, each a strip of
 * quads stepped along the CurvySpline. Create instantiates the prefab, and Init gathers the
 * spline, drift zones and width markers that CreateMesh needs. CreateMesh walks the spline with a
 * small state machine that switches between straight-zone and drift-zone styling. A downward
 * raycast drops every vertex onto the ground. Widths, offsets and opacity get fresh random jitter
 * on each row, so each rebuild gives a slightly different mesh.
 */
using System;
using UnityEngine;


public class TrackLines : MonoBehaviour
{
    public float RaycastOffset = 1.0f;
    public float FloorOffset = 0.05f;

    public float SegmentLength = 1.5f;
    public float StraightZoneEdgeLineWidth = 0.15f;
    public float StraightZoneCentreLineWidth = 0.15f;
    public float DriftZoneEdgeLineWidth = 0.25f;
    public float DriftZoneCentreLineWidth = 0.25f;
    public float TrackWidthOffset;
    public float TrackWidthScale = 1;
    public float StraightZoneTiling = 0.8f;
    public float DriftZoneTiling = 0.6f;
    public float OffsetRandomness = 0.05f;
    public float WidthRandomness = 0.02f;
    public float OpacityRandomness = 0.5f;
    public Color32 StraightZoneColor = Color.white;
    public Color32 DriftZoneColor = Color.yellow;

    private Mesh Line;

    private CurvySpline Spline;
    private DriftZones DriftZones;
    private TrackWidths TrackWidths;

    private int RaycastLayerMask;

    public static TrackLines Create(GameObject trackRoot, GameObject parent)
    {
        var prefab = Resources.Load("TrackLines");
        var instance = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
        instance.transform.parent = parent.transform;

        var newInstance = instance.GetComponent<TrackLines>();
        newInstance.Init(trackRoot);
        return newInstance;
    }

    private void Init(GameObject trackRoot)
    {
        Spline = trackRoot.GetComponentInChildren<CurvySpline>();
        DriftZones = new DriftZones(trackRoot);
        TrackWidths = new TrackWidths(trackRoot);

        // GetPos needs the raycast mask, so it is set before the mesh is built.
        RaycastLayerMask = RaycastMask.GetMask(eLayers.Car);

        CreateMesh();
    }

    public void CreateMesh()
    {
        // The step is spread evenly over the lap: length 100 with SegmentLength 1.5 gives 66
        // segments of about 1.515 each.
        var segments = (int)(Spline.Length / SegmentLength);
        var segmentLength = Spline.Length / (float)segments;
        
        int driftzoneCount = DriftZones.Zones.Length;
        // Each drift zone gets extra rows for its boundaries, where two rows sit at the same
        // distance, one in each style.
        segments += driftzoneCount * 8;

        // Each row holds six vertices (two per line), and each segment has three quads of six
        // indices.
        var verts = new Vector3[(segments + 1) * 2 * 3];
        var uv = new Vector2[(segments + 1) * 2 * 3];
        var colors = new Color32[(segments + 1) * 2 * 3];
        var trilist = new int[segments * 6 * 3];

        DriftZone driftZone = null;
        VertMode mode = VertMode.StraightZone;
        var splineDist = 0.0f;
        var lastSplineDist = 0.0f;
        var prevSplineDist = 0.0f;
        var texU = 0.0f;

        for (int i = 0; i < segments + 1; ++i)
        {
            // The mode at the top of the loop decides this row's style; the switch below picks the
            // next row's distance.
            var inDriftZone = mode == VertMode.StartingDriftZone || mode == VertMode.DriftZone || mode == VertMode.EndingDriftZone;

            // Spline points
            var splinePos = Spline.InterpolateByDistance(splineDist);
            var splineTangent = Spline.GetTangentByDistanceFast(splineDist);
            var splineRight = new Vector3(splineTangent.z, 0, -splineTangent.x);

            // trackWidth is the distance from the centre to each edge line.
            var trackWidth = TrackWidths.GetWidth(splineDist) * TrackWidthScale + TrackWidthOffset;

            var edgeLineWidth = inDriftZone ? DriftZoneEdgeLineWidth : StraightZoneEdgeLineWidth;
            var centreLineWidth = inDriftZone ? DriftZoneCentreLineWidth : StraightZoneCentreLineWidth;

            var leftEdgeOffset = -trackWidth + UnityEngine.Random.Range(-OffsetRandomness, OffsetRandomness);
            var leftEdgeWidth = edgeLineWidth + UnityEngine.Random.Range(-WidthRandomness, WidthRandomness);
            var leftEdgeLine1Pos = GetPos(splinePos, splineRight, leftEdgeOffset - leftEdgeWidth);
            var leftEdgeLine2Pos = GetPos(splinePos, splineRight, leftEdgeOffset + leftEdgeWidth);

            var centreOffset = UnityEngine.Random.Range(-OffsetRandomness, OffsetRandomness);
            var centreWidth = centreLineWidth;
            // A zero-width centre line gets no width jitter, so it stays collapsed.
            if (centreWidth > 0)
                centreWidth += UnityEngine.Random.Range(-WidthRandomness, WidthRandomness);
            var centreLeftLinePos = GetPos(splinePos, splineRight, centreOffset - centreWidth);
            var centreRightLinePos = GetPos(splinePos, splineRight, centreOffset + centreWidth);

            var rightEdgeOffset = trackWidth + UnityEngine.Random.Range(-OffsetRandomness, OffsetRandomness);
            var rightEdgeWidth = edgeLineWidth + UnityEngine.Random.Range(-WidthRandomness, WidthRandomness);
            var rightEdgeLine1Pos = GetPos(splinePos, splineRight, rightEdgeOffset - rightEdgeWidth);
            var rightEdgeLine2Pos = GetPos(splinePos, splineRight, rightEdgeOffset + rightEdgeWidth);

            verts[i * 6 + 0] = leftEdgeLine1Pos;
            verts[i * 6 + 1] = leftEdgeLine2Pos;
            verts[i * 6 + 2] = centreLeftLinePos;
            verts[i * 6 + 3] = centreRightLinePos;
            verts[i * 6 + 4] = rightEdgeLine1Pos;
            verts[i * 6 + 5] = rightEdgeLine2Pos;

            // u picks one half of the texture, 0 to 0.5 for drift zones and 0.5 to 1 for straight
            // ones, running across each line from one side to the other; v is the running texU.
            var colorUStart = inDriftZone ? 0.0f : 0.5f;
            var colorUEnd = colorUStart + 0.5f;
            uv[i * 6 + 0] = new Vector2(colorUEnd, texU);
            uv[i * 6 + 1] = new Vector2(colorUStart, texU);
            uv[i * 6 + 2] = new Vector2(colorUStart, texU);
            uv[i * 6 + 3] = new Vector2(colorUEnd, texU);
            uv[i * 6 + 4] = new Vector2(colorUStart, texU);
            uv[i * 6 + 5] = new Vector2(colorUEnd, texU);

            var col = inDriftZone ? DriftZoneColor : StraightZoneColor;
            // With OpacityRandomness 0.5, alpha falls between about 127 and 255.
            col.a = (byte)(UnityEngine.Random.Range(1.0f - OpacityRandomness, 1.0f) * 255);
            colors[i * 6 + 0] = col;
            colors[i * 6 + 1] = col;
            colors[i * 6 + 2] = col;
            colors[i * 6 + 3] = col;
            colors[i * 6 + 4] = col;
            colors[i * 6 + 5] = col;

            if (i < segments)
            {
                int ti = i * 18;
                int vi = i * 6;
                // For each of the three lines, a quad joins the line's two vertices in this row to
                // the same two in the next row, six indices on; then vi moves two vertices across
                // to the next line.
                for (int j = 0; j < 3; ++j)
                {
                    trilist[ti + 0] = vi + 0 + 1;
                    trilist[ti + 1] = vi + 0;
                    trilist[ti + 2] = vi + 6;
                    trilist[ti + 3] = vi + 6;
                    trilist[ti + 4] = vi + 6 + 1;
                    trilist[ti + 5] = vi + 1;

                    ti += 6;
                    vi += 2;
                }
            }

            lastSplineDist = splineDist;

            // Entering a zone: when StraightZone steps forward and GetDriftZone reports a zone,
            // the new distance is saved and the next row is a straight row at the zone's visual
            // start H. StartingDriftZone then adds a drift row at H with v reset to 0 and returns
            // to the saved distance. Leaving a zone mirrors this at the zone's LastSegment
            // distance.
            switch (mode)
            {
                case VertMode.StartingDriftZone:
                    mode = VertMode.DriftZone;
                    splineDist = prevSplineDist;
                    break;

                case VertMode.DriftZone:
                    splineDist = splineDist + segmentLength;
                    var currentDriftZone = GetDriftZone(splineDist);
                    if (currentDriftZone == null)
                    {
                        mode = VertMode.EndingDriftZone;
                        prevSplineDist = splineDist;
                        // driftZone still holds the zone found on entry; currentDriftZone is only
                        // tested for null.
                        splineDist = driftZone.LastSegment.Distance;
                    }
                    break;

                case VertMode.EndingDriftZone:
                    mode = VertMode.StartingStraightZone;
                    texU = 0;
                    break;

                case VertMode.StartingStraightZone:
                    mode = VertMode.StraightZone;
                    splineDist = prevSplineDist;
                    break;

                case VertMode.StraightZone:
                    splineDist = splineDist + segmentLength;
                    driftZone = GetDriftZone(splineDist);
                    if (driftZone != null)
                    {
                        mode = VertMode.EndingStraightZone;
                        prevSplineDist = splineDist;
                        splineDist = driftZone.HandbrakePerfectLineVisualSplineDist;
                    }
                    break;

                case VertMode.EndingStraightZone:
                    mode = VertMode.StartingDriftZone;
                    texU = 0;
                    break;
            }

            // texU advances by the distance to the next row at the current style's tiling; at a
            // boundary the next row has the same distance, so nothing is added.
            var length = splineDist - lastSplineDist;
            var tiling = inDriftZone ? DriftZoneTiling : StraightZoneTiling;
            texU += length * tiling;
        }

        Line = new Mesh();
        Line.vertices = verts;
        Line.uv = uv;
        Line.colors32 = colors;
        Line.triangles = trilist;
        Line.RecalculateBounds();

        var meshFilter = gameObject.GetComponent<MeshFilter>();
        meshFilter.mesh = Line;
    }

    private DriftZone GetDriftZone(float dist)
    {
        // Besides zones containing dist, this also returns the next zone when its visual start
        // lies less than half a lap behind dist. With length 100 and dist 50, a start at 49 wraps
        // to 99 and counts; a start at 52 gives 2 and doesn't.
        var driftZone = DriftZones.GetDriftZone(dist);
        if (driftZone == null)
        {
            var nextDriftZone = DriftZones.GetNextDriftZone(dist);
            var splineDiff = nextDriftZone.HandbrakePerfectLineVisualSplineDist - dist;
            splineDiff = (splineDiff + Spline.Length) % Spline.Length;
            if (splineDiff > Spline.Length * 0.5f)
                driftZone = nextDriftZone;
        }

        return driftZone;
    }

    private Vector3 GetPos(Vector3 splinePos, Vector3 right, float offset)
    {
        // The ray starts RaycastOffset above the offset point and reaches 20 units down; without a
        // hit the point keeps its spline height. Either way it is then lifted by FloorOffset.
        var from = splinePos + (right * offset) + Vector3.up * RaycastOffset;

        RaycastHit hitInfo;
        bool hits = Physics.Raycast(from, -Vector3.up, out hitInfo, 20, RaycastLayerMask);
        if (hits)
        {
            from = hitInfo.point;
        }
        from += Vector3.up * FloorOffset;
        return from;
    }

    /// <summary>
    /// Only StraightZone and DriftZone advance by a segment; the other four modes emit the paired
    /// rows at zone boundaries.
    /// </summary>
    private enum VertMode
    {
        StartingDriftZone,
        DriftZone,
        EndingDriftZone,
        StartingStraightZone,
        StraightZone,
        EndingStraightZone
    }
}
