/*
 * For every drift zone on the car's spline, this computes where the handbrake line should sit and
 * stores that position and offset on the zone. When asked, it also places the visual markers for
 * each zone: two arrow signs, a line, a gantry and chevron markers. All placement goes through
 * GetPos, which snaps a point to the ground with a downward raycast. For the drift zone just ahead
 * of the car, the line, gantry and signs are then shifted by a separate first-corner offset.
 */
using System;
using UnityEngine;

public class HandbrakeSigns
{
    /// <summary>
    /// Arrow prefabs indexed by the integer value of DriftZone.eHandbrakeSign. Each side runs
    /// Tight, Medium, Long.
    /// </summary>
    private static string[] SignPrefabs =
    {
        "TL_PFB_Arrow_Left_Tight",
        "TL_PFB_Arrow_Left_Medium",
        "TL_PFB_Arrow_Left_Long",
        "TL_PFB_Arrow_Right_Tight",
        "TL_PFB_Arrow_Right_Medium",
        "TL_PFB_Arrow_Right_Long"
    };

    /// <summary>
    /// Loads the three shared prefabs once, then handles each zone in turn. The perfect-line
    /// offsets are written to every zone, even when createHandbrakeLines is false.
    /// </summary>
    public static void Create(CarController car, bool createHandbrakeLines)
    {
        UnityEngine.Object handbrakeLinePrefab = Resources.Load("TL_PFB_Handbrake_Line");
        UnityEngine.Object handbrakeGantryPrefab = Resources.Load("TL_PFB_Handbrake_Gantry");
        UnityEngine.Object driftZoneMarkerPrefab = Resources.Load("TL_PFB_Drift_Marker");

        // The z scale of the line prefab sets zOffsetForEachForeach, which is added to every line
        // distance below.
        GameObject prefab = handbrakeLinePrefab as GameObject;
        Vector3 prefabScale = prefab.transform.localScale;
        float zOffsetForEachForeach = prefabScale.z * 0.833f; // abitrary scalar but seems to work
        
        // This zone is the one ahead of the car's current spline distance. Only it gets the
        // first-corner treatment at the end of the loop.
        DriftZone nextDriftZone = car.SplineData.DriftZones.GetNextDriftZone(car.SplineDistance);
        foreach (DriftZone driftZone in car.SplineData.DriftZones.Zones)
        {
            // One root object per zone, which parents every object created for that zone.
            GameObject driftZoneRoot = new GameObject("HandbrakeLine" + driftZone.name);

            float driftZoneEntrySpeed = car.GetDriftZoneEntrySpeedMS(driftZone);

            DriftZoneSegment firstDriftZoneSegment = driftZone.FirstSegment;
            float angle = Mathf.Abs(firstDriftZoneSegment.Angle);

            // The perfect-angle window is the first segment's absolute angle widened by the
            // upgrade's start and end offsets.
            float greatAngleStart = angle + car.Upgrades.DriftZonePerfectAngleStart;
            float greatAngleEnd = angle + car.Upgrades.DriftZonePerfectAngleEnd;
            // HandbrakeLinePerfectPos picks a point inside that window. For example, angle 40,
            // offsets -5 and +5, and pos 0.5 give a = 40.
            float a = Mathf.Lerp(greatAngleStart, greatAngleEnd, car.Params.Global.HandbrakeLinePerfectPos);
            driftZone.HandbrakePerfectLineOffset = car.CalcHandbrakeLineOffset(driftZoneEntrySpeed, a, float.MaxValue);

            // Wheelbase is the front-to-rear z distance between the left wheel colliders.
            float wheelBase = Mathf.Abs(car.Physics.WheelColliders[CarWheel.FrontLeft].transform.localPosition.z - car.Physics.WheelColliders[CarWheel.RearLeft].transform.localPosition.z);
            // The visible line sits back from the zone start by the computed offset and the
            // wheelbase, and forward by zOffsetForEachForeach.
            driftZone.HandbrakePerfectLineVisualSplineDist = car.SplineData.ModSplineDist(driftZone.FirstSegment.Distance - driftZone.HandbrakePerfectLineOffset + zOffsetForEachForeach - wheelBase);

            if (createHandbrakeLines)
            {
                // Handbrake line sign
                Vector3 pos;
                Vector3 look;
                car.SplineData.GetSmoothedSplineInfo(driftZone.HandbrakePerfectLineVisualSplineDist, out pos, out look);
                // Yaw in degrees, measured from +Z toward +X. Signs are turned a further 90
                // degrees so they face across the track.
                float heading = Mathf.Atan2(look.x, look.z) * Mathf.Rad2Deg;
                Quaternion rot = Quaternion.Euler(0, heading + 90, 0);
                // Look rotated 90 degrees in the XZ plane. For example, look (0,0,1) gives right
                // (1,0,0).
                Vector3 right = new Vector3(look.z, 0, -look.x);

                float trackWidth = car.SplineData.TrackWidths.GetWidth(driftZone.HandbrakePerfectLineVisualSplineDist);

                // Each sign sits one track width out to its side, adjusted by the zone's per-side
                // offset, and 0.5 back along the spline.
                Vector3 leftPos = GetPos(pos, look, right, -trackWidth + driftZone.HandbrakeSignLeftOffset.x, driftZone.HandbrakeSignLeftOffset.y, -0.5f);
                Vector3 rightPos = GetPos(pos, look, right, +trackWidth + driftZone.HandbrakeSignRightOffset.x, driftZone.HandbrakeSignRightOffset.y, -0.5f);

                var sign = driftZone.HandbrakeSign;
                // With no explicit sign, the direction comes from the heading change 10 units into
                // the zone. A negative delta gives LEFT.
                if (sign == DriftZone.eHandbrakeSign.NONE)
                {
                    car.SplineData.GetSmoothedSplineInfo(driftZone.FirstSegment.Distance + 10, out pos, out look);
                    float heading2 = Mathf.Atan2(look.x, look.z) * Mathf.Rad2Deg;
                    float headingDelta = MathUtils.EnsureAngleWithin180Degrees(heading2 - heading, 0);
                    sign = (headingDelta < 0) ? DriftZone.eHandbrakeSign.LEFT : DriftZone.eHandbrakeSign.RIGHT; // Reversed because we are looking at segment start

                    car.SplineData.GetSmoothedSplineInfo(driftZone.FirstSegment.Distance + 10, out pos, out look);
                    float heading3 = Mathf.Atan2(look.x, look.z) * Mathf.Rad2Deg;
                    float headingDelta3 = MathUtils.EnsureAngleWithin180Degrees(heading3 - heading, 0);
                    float zoneLength = car.SplineData.ModSplineDist(driftZone.LastSegment.Distance - driftZone.FirstSegment.Distance);
                    // Adding 2 or 1 to the sign steps it along SignPrefabs from Tight to Long or
                    // Medium. Zones longer than 60 always get the +2 step.
                    if (zoneLength > 60)
                        sign = sign + 2;
                    else if (Mathf.Abs(headingDelta3) <= 120)
                        sign = sign + 1;
                }

                UnityEngine.Object prefabArrow = Resources.Load(SignPrefabs[(int)sign]);

                GameObject sl = UnityEngine.Object.Instantiate(prefabArrow, leftPos, rot) as GameObject;
                sl.transform.parent = driftZoneRoot.transform;
                sl.name = "HandbrakeSignLeft";
                // Renderers are kept on the zone so the signs, line and gantry can be reached
                // through it later.
                driftZone.HandbrakeSignLeft = sl.GetComponentInChildren<Renderer>();

                GameObject sr = UnityEngine.Object.Instantiate(prefabArrow, rightPos, rot) as GameObject;
                sr.transform.parent = driftZoneRoot.transform;
                sr.name = "HandbrakeSignRight";
                driftZone.HandbrakeSignRight = sr.GetComponentInChildren<Renderer>();


                // Handbrake line
                car.SplineData.GetSmoothedSplineInfo(driftZone.HandbrakePerfectLineVisualSplineDist, out pos, out look);
                heading = Mathf.Atan2(look.x, look.z) * Mathf.Rad2Deg;
                rot = Quaternion.Euler(0, heading, 0);

                // Zero look and right vectors mean no sideways or forward shift, only the height
                // offset above the ground.
                Vector3 linePos = GetPos(pos, Vector3.zero, Vector3.zero, 0, driftZone.HandbrakeLineHeightOffset, 0);

                GameObject hbl = UnityEngine.Object.Instantiate(handbrakeLinePrefab, linePos, rot) as GameObject;
                hbl.transform.parent = driftZoneRoot.transform;
                hbl.name = "HandbrakeLine";
                driftZone.HandbrakeLine = hbl.GetComponentInChildren<Renderer>();

                Vector3 gantryPos = GetPos(pos, Vector3.zero, Vector3.zero, 0, 0, 0);
                GameObject hg = UnityEngine.Object.Instantiate(handbrakeGantryPrefab, gantryPos, rot) as GameObject;
                hg.transform.parent = driftZoneRoot.transform;
                hg.name = "HandbrakeLineGantry";
                driftZone.HandbrakeGantry = hg.GetComponentInChildren<Renderer>();

                // Chevron markers start 0.4 past the line, so the markers stop just short of it.
                float firstDriftVisualLinePos = driftZone.HandbrakePerfectLineVisualSplineDist + 0.4f; // start them all into the drift zone slightly

                float firstDriftZonePos = firstDriftZoneSegment.Distance;
                // The first chevron sits PreDriftZoneChevronNum+1 spacings before the zone. If
                // that point falls before the line, one spline length is added, so a wrapped gap
                // stays positive.
                float startDist = firstDriftZonePos - ((DriftZones.ChevronSpacing) * (DriftZones.PreDriftZoneChevronNum + 1));

                if (startDist < firstDriftVisualLinePos)
                    startDist += car.SplineData.Spline.Length;

                // Gaps of half a lap or more are treated as no room, and no markers are placed.
                // For example, zone at 500, spacing 5 and 3 chevrons give a start of 480. With the
                // line at 470.4, markers go at 480 and 475.
                if ((startDist - firstDriftVisualLinePos) < car.SplineData.Spline.Length / 2)
                {
                    for (float i = startDist; i >= firstDriftVisualLinePos; i -= ((DriftZones.ChevronSpacing)))
                    {
                        DriftZones.InstantiateDriftZoneMarker(driftZoneMarkerPrefab, car.SplineData.Spline, driftZoneRoot.transform, i);
                    }
                }

                // Repeat for first corner Handbrake line
                if (driftZone == nextDriftZone)
                {
                    // The first-corner offset replaces the normal one only for displaced
                    // rendering. The chevron markers are not moved.
                    driftZone.HandbrakePerfectLineFirstCornerOffset = car.CalcFirstCornerHandbrakeLineOffset(driftZone, a);
                    float firstCornerHandbrakeLineVisTempSplineDist = car.SplineData.ModSplineDist(driftZone.FirstSegment.Distance - driftZone.HandbrakePerfectLineFirstCornerOffset + zOffsetForEachForeach - wheelBase);

                    car.SplineData.GetSmoothedSplineInfo(firstCornerHandbrakeLineVisTempSplineDist, out pos, out look);

                    Vector3 linePos2 = GetPos(pos, Vector3.zero, Vector3.zero, 0, driftZone.HandbrakeLineFirstCornerHeightOffset, 0);

                    // The world-space difference between the two line positions is stored and
                    // applied to the line, the gantry and both signs.
                    driftZone.HandbrakeFirstCornerRenderOffset = linePos2 - linePos;
                    driftZone.HandbrakeLine.transform.position += driftZone.HandbrakeFirstCornerRenderOffset;
                    driftZone.HandbrakeGantry.transform.position += driftZone.HandbrakeFirstCornerRenderOffset;
                    driftZone.HandbrakeSignLeft.transform.position += driftZone.HandbrakeFirstCornerRenderOffset;
                    driftZone.HandbrakeSignRight.transform.position += driftZone.HandbrakeFirstCornerRenderOffset;
                }
            }
        }
    }

    /// <summary>
    /// Starts 1 unit above the offset point and casts 20 units down. On a hit the point snaps to
    /// the ground. Otherwise it keeps the raised position. yOffset is added after snapping, so it
    /// is a height above the ground.
    /// </summary>
    private static Vector3 GetPos(Vector3 splinePos, Vector3 look, Vector3 right, float xOffset, float yOffset, float zOffset)
    {
        Vector3 pos = splinePos + (right * xOffset) + (look * zOffset) + (Vector3.up * 1);

        RaycastHit hit;
        bool isHit = Physics.Raycast(pos, -Vector3.up, out hit, 20);
        if (isHit)
        {
            pos = hit.point;
        }

        pos += Vector3.up * yOffset;

        return pos;
    }
}
