/*
 * Collects every DriftZone under a parent object, sorted by the distance of each zone's first
 * segment, and answers lookups by track distance. It finds the zone containing a distance, the
 * last zone ending before it, and the zone after that one, wrapping around the lap. It also places
 * marker prefabs on the track surface at a spline distance. It does this by raycasting down at
 * four points around the spline and taking the marker's position and orientation from the hits.
 */
using UnityEngine;

public class DriftZones
{
    public DriftZone[] Zones { get; private set; }
    public static float ChevronSpacing = 4.0f;
    public static int PreDriftZoneChevronNum = 2;

    public DriftZones(GameObject parent)
    {
        Zones = parent.GetComponentsInChildren<DriftZone>();

        // The reverse scans in GetPreviousDriftZone and GetNextDriftZone rely on this ascending
        // start order.
        System.Array.Sort(Zones, (DriftZone a, DriftZone b) =>
            { 
                DriftZoneSegment aSegment = a.FirstSegment;
                return aSegment.Distance.CompareTo(b.FirstSegment.Distance); 
            } );
    }

    public DriftZone GetDriftZone(float dist)
    {
        if (Zones == null)
            return null;

        for (var i = 0; i < Zones.Length; ++i)
        {
            var zone = Zones[i];

            // Both ends are inclusive, and the first zone in sorted order that contains dist wins.
            if (dist < zone.FirstSegment.Distance)
                continue;

            if (dist > zone.LastSegment.Distance)
                continue;

            return zone;
        }

        return null;
    }

    public DriftZone GetPreviousDriftZone(float dist)
    {
        if (Zones == null || Zones.Length == 0)
            return null;

        for (var i = Zones.Length - 1; i >= 0; --i)
        {
            var zone = Zones[i];

            if (dist > zone.LastSegment.Distance)
                return Zones[i];
        }

        // When dist lies before the end of every zone, the previous zone wraps around to the last
        // zone of the lap.
        return Zones[Zones.Length - 1];
    }

    public DriftZone GetNextDriftZone(float dist)
    {
        if (Zones == null || Zones.Length == 0)
            return null;

        for (var i = Zones.Length - 1; i >= 0; --i)
        {
            var zone = Zones[i];

            if (dist > zone.LastSegment.Distance)
                return Zones[(i + 1) % Zones.Length];
        }

        // No zone has ended yet, so the next zone is the first one.
        return Zones[0];
    }

    public static void InstantiateDriftZoneMarker(Object prefab, CurvySpline spline, Transform parent, float dist)
    {
        // Get data on the surface of the track
        dist = (dist + spline.Length) % spline.Length;
        float distanceSplineTF;
        // The dist wrapped above lands on the spline for offsets down to minus one length: -5 on a
        // 100-long spline becomes 95.
        var splineSegment = spline.TFToSegment(spline.DistanceToTF(dist), out distanceSplineTF);

        var position = splineSegment.Interpolate(distanceSplineTF);
        var tangent = splineSegment.GetTangent(distanceSplineTF);
        // This is the tangent turned a quarter turn about the vertical axis with its height
        // dropped. A tangent of (0,0,1) gives (1,0,0).
        var right = new Vector3(tangent.z, 0.0f, -tangent.x);

        // Four samples, half a unit ahead and behind and TrackWidth.Default to either side, are
        // each dropped onto the ground by GetSplinePos.
        var pos0 = GetSplinePos(position, tangent, right, -0.5f, -TrackWidth.Default);
        var pos1 = GetSplinePos(position, tangent, right, 0.5f, -TrackWidth.Default);
        var pos2 = GetSplinePos(position, tangent, right, -0.5f, TrackWidth.Default);
        var pos3 = GetSplinePos(position, tangent, right, 0.5f, TrackWidth.Default);

        // The marker sits at the average of the ground hits, lifted slightly.
        position = (pos0 + pos1 + pos2 + pos3) * 0.25f;
        position.y += 0.11f;

        // This vector runs across the track and the tangent below runs along it, both following
        // the ground's slope. Their cross product, for example forward (0,0,1) crossed with right
        // (1,0,0), gives up (0,1,0), which becomes the rotation's up.
        var normal = ((pos2 + pos3) * 0.5f - (pos0 + pos1) * 0.5f).normalized;
        tangent = ((pos1 + pos3) * 0.5f - (pos0 + pos2) * 0.5f).normalized;
        var biNormal = Vector3.Cross(tangent, normal);
        var rotation = Quaternion.LookRotation(tangent, biNormal);

        GameObject zoneArrow = null;
        // Outside play mode zoneArrow stays null, and the method returns without placing anything.
        if (Application.isPlaying)
        {
            zoneArrow = GameObject.Instantiate<GameObject>(prefab as GameObject);
        }
        
        if (zoneArrow == null)
            return;

        zoneArrow.transform.parent = parent;
        zoneArrow.transform.position = position;
        zoneArrow.transform.rotation = rotation;
    }

    static Vector3 GetSplinePos(Vector3 pos, Vector3 look, Vector3 right, float lookOffset, float rightOffset)
    {
        // The ray starts 2 units above the offset point and is cast 20 units down. On a miss, the
        // point is returned without being dropped to the ground.
        pos += look * lookOffset + right * rightOffset + Vector3.up * 2.0f;
        RaycastHit hitInfo;
        bool hit = Physics.Raycast(pos, -Vector3.up, out hitInfo, 20.0f);

        if (hit)
            pos = hitInfo.point;
        return pos;
    }
}
