/*
 * Declares the dolly movement mode, either linear or curve, and an easing selector that also has a
 * Curve option.
 */
using UnityEngine;

namespace RaceKings.CameraSequencer {
    public enum DollyMovement {
        Linear,
        Curve
    };

    public enum EaseType {
        Linear,
        InCubic,
        OutCubic,
        InOutSmooth,
        InOutSmoother,
        InOutCubic,
        Curve
    };
}
