/*
 * Declares the camera kinds and the car points a camera can look at; None and Custom come before
 * the fixed part targets.
 */
using UnityEngine;

namespace RaceKings.CameraSequencer {
    public enum CameraType {
        Prime,
        Zoom,
        Maya
    };

    [ExecuteInEditMode]
    public enum LookAtAutoTarget {
        None,
        Custom,
        Front_Badge,
        Front_Wheel_R,
        Front_Wheel_L,
        Rear_Wheel_R,
        Rear_Wheel_L,
        Mirror_L,
        Mirror_R
    };
}
