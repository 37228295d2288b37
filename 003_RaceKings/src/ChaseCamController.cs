/*
 * Moves a car-bodied object along the target car's spline so that it trails that car at a changing
 * distance, as the anchor for the chase camera. On each fixed step it reads its own yaw, then
 * recomputes the gap from the target's throttle, drift angle, drift-zone mode and car length. It
 * looks up the smoothed spline point at that distance, places the object there with lane and
 * front-axle offsets, and passes the spline direction, speed and yaw to CarPhysics and CarVisuals.
 * On devices marked for cheap physics, the transform write and body roll move from FixedUpdate to
 * Update, which runs them once per new fixed step. The cached pose fields carry the result between
 * the two loops.
 */
using UnityEngine;

public class ChaseCamController : MonoBehaviour {
    public CarPhysics Physics { get; private set; }
    public CarVisuals Visuals { get; private set; }
    public ChaseCamParams Params { get; private set; }

    public CarSplineData SplineData { get; private set; }
    public CarController TargetCarController { get; set; }

    private float SplineDistance;
    private Vector3 SplinePos;
    private Vector3 SplineLook;
    private Vector3 SplineRight;
    private float SplineAngle;

    private DriftZone CurrentDriftZone;
    private DriftZoneData DriftZoneData;

    /// <summary>
    /// Only z is set, in Init, to the front axle's local z.
    /// </summary>
    private Vector3 FrontMiddleOffset;

    public bool DriftZoneCamera { get; set; }
    private float TargetCameraDist;
    public float CameraDist { get; private set; }
    public float CameraDistIncludingCarSize { get; private set; }

    // visual update optimization
    private int FixedUpdateCount = 0;
    /// <summary>
    /// VisualUpdate runs only when this lags behind FixedUpdateCount.
    /// </summary>
    private int LastVisualUpdate = 0;
    private Quaternion CarRotation;
    private Vector3 CarPosition;
    private float TimeDelta;
    private float CarAngle;
    private float SpeedMS;

    // for timers
    private System.Action UpdateSplineDistanceDelegate;
    private System.Action UpdateSplineInfoFromSplineDistanceDelegate;
    private System.Action UpdateCarPosDelegate;
    private System.Func<float> GetCarRotationDelegate;
    private System.Action<Vector3, float, float, bool> UpdateCarForcesDelegate;
    private System.Action CorrectPhysicsCarDeltasDelegate;
    private System.Action<Vector3, float, float> UpdateBodyRollDelegate;
    private System.Action SetCarPositionDelegate;

    public ChaseCamController() {
    }
    // Creator
    public static ChaseCamController Create(GameObject go, GameObject trackRoot, CarController playerCarController) {
        // On an active GameObject, AddComponent runs Awake before returning, so Params, Physics
        // and Visuals exist when Init reads them. The GameObject must already carry CarPhysics,
        // CarVisuals and ChaseCamParams.
        ChaseCamController controller = go.AddComponent<ChaseCamController>() as ChaseCamController;
        controller.Init(trackRoot, playerCarController);
        return controller;
    }

    // private Initialisation
    void Awake() {
        Physics = gameObject.GetComponent<CarPhysics>() as CarPhysics;
        Visuals = gameObject.GetComponent<CarVisuals>() as CarVisuals;

        Params = gameObject.GetComponent<ChaseCamParams>() as ChaseCamParams;

        //for timers
        UpdateSplineDistanceDelegate = UpdateSplineDistance;
        UpdateSplineInfoFromSplineDistanceDelegate = UpdateSplineInfoFromSplineDistance;
        UpdateCarPosDelegate = UpdateCarPos;
        GetCarRotationDelegate = GetCarRotation;
        UpdateCarForcesDelegate = Physics.UpdateCarForces;
        CorrectPhysicsCarDeltasDelegate = Physics.CorrectPhysicsCarDeltas;
        UpdateBodyRollDelegate = Visuals.UpdateBodyRoll;
        SetCarPositionDelegate = SetCarPosition;
    }
    private void Init(GameObject trackRoot, CarController playerCarController) {
        // TargetCarController is not set here, so the UpdateSplineDistance call below returns
        // early. SplineDistance then keeps its previous value, which is zero on a new component.
        SplineData = playerCarController.SplineData;

        CameraDist = TargetCameraDist = Params.Camera.StraightZoneCameraDistMin;

        UpdateSplineDistance();
        UpdateSplineInfoFromSplineDistance();

        Visuals.Init(Params.Global, Params.Performance);
        Visuals.transform.position = SplinePos;

        Physics.Init(Params.Global);

        // This is the mean local z of the two front wheels, for example 1.3 and 1.5 give 1.4.
        // UpdateCarPos subtracts it so that the front axle midpoint, not the transform origin,
        // sits on the spline point.
        FrontMiddleOffset.z = (Physics.WheelColliders[CarWheel.FrontLeft].transform.localPosition.z + Physics.WheelColliders[CarWheel.FrontRight].transform.localPosition.z) * 0.5f;

        Visuals.VisualBodyTransform.GetComponent<BoxCollider>().enabled = false;

        Params.Camera.Init();
    }
    private void UpdateSplineInfoFromSplineDistance() {
        CurrentDriftZone = SplineData.DriftZones.GetDriftZone(SplineDistance);
        if (CurrentDriftZone != null) {
            DriftZoneData = CurrentDriftZone.GetDriftZoneData(SplineDistance);
        } else {
            // With no drift zone, only the angle is reset and the other zone data keep their last
            // values.
            DriftZoneData.Angle = 0f;
        }

        SplineData.GetSmoothedSplineInfo(SplineDistance, out SplinePos, out SplineLook);
        // This turns the look direction 90° about y to get the rightward perpendicular, for
        // example a look of (0,0,1) gives (1,0,0).
        SplineRight = new Vector3(SplineLook.z, 0f, -SplineLook.x);
        // This is the yaw in degrees measured from +z toward +x, for example a look of (1,0,0)
        // gives 90.
        SplineAngle = Mathf.Atan2(SplineLook.x, SplineLook.z) * Mathf.Rad2Deg;
    }
    private Vector3 GetFrontCentreWorldPos() {
        return (Visuals.GetFloorPos(Physics.WheelColliders[CarWheel.FrontLeft]) + Visuals.GetFloorPos(Physics.WheelColliders[CarWheel.FrontRight])) * 0.5f;
    }

    void FixedUpdate() {
        PhaseTimer.FixedUpdateStart("ChaseCamController");

        FixedUpdateCount++;
        TimeDelta -= Time.deltaTime;

        // TargetCarController must be assigned before the first FixedUpdate, because it is read
        // here without a null check.
        SpeedMS = TargetCarController.SpeedMS;

        // The yaw is read before the new pose is set, so it comes from the last transform write.
        CarAngle = CallTimer<float>.Call(GetCarRotationDelegate);

        // The order matters: the distance feeds the spline lookup, and the spline point, angle and
        // right vector feed UpdateCarPos and the forces.
        CallTimer.Call(UpdateSplineDistanceDelegate);
        CallTimer.Call(UpdateSplineInfoFromSplineDistanceDelegate);
        CallTimer.Call(UpdateCarPosDelegate);
        CallTimer.Call<Vector3, float, float, bool>(UpdateCarForcesDelegate, SplineLook, SpeedMS, CarAngle, false);

        if (!DeviceQuality.CheapCarPhysics) {
            // fixup some instability issues on hi-refresh rate screens
            CallTimer.Call(CorrectPhysicsCarDeltasDelegate);
            CallTimer.Call<Vector3, float, float>(UpdateBodyRollDelegate, SplineLook, SpeedMS, CarAngle);
        }

        PhaseTimer.FixedUpdateStop("ChaseCamController");
    }

    void Update() {
        PhaseTimer.UpdateStart("ChaseCamController");

        //interpolate FixedUdpapte() with capped framerate.
        TimeDelta += Time.deltaTime;

        // This runs at most once per fixed step. Extra render frames between steps do nothing, and
        // several steps within one frame give only one VisualUpdate.
        if (LastVisualUpdate < FixedUpdateCount) {
            VisualUpdate();
            LastVisualUpdate = FixedUpdateCount;
        }

        PhaseTimer.UpdateStop("ChaseCamController");
    }

    void VisualUpdate() {
        if (DeviceQuality.CheapCarPhysics) {
            CallTimer.Call(SetCarPositionDelegate);

            // On cheap devices the physics delta correction runs only on even frame counts.
            if ((Time.frameCount & 1) == 0) {
                CallTimer.Call(CorrectPhysicsCarDeltasDelegate);
            }

            CallTimer.Call<Vector3, float, float>(UpdateBodyRollDelegate, SplineLook, SpeedMS, CarAngle);
        }
    }

    private void SetCarPosition() {
        Quaternion rotation = new Quaternion();
        Vector3 position = new Vector3();

        rotation = CarRotation;
        position = CarPosition;

        CallTimer.Push("setting transform.rotation");
        transform.rotation = rotation;
        CallTimer.Pop("setting transform.rotation");

        CallTimer.Push("setting transform.position");
        transform.position = position;
        CallTimer.Pop("setting transform.position");
    }

    private void UpdateSplineDistance() {
        if (TargetCarController == null) {
            return;
        }

        bool isDriftZoneCamera = DriftZoneCamera && !Params.Camera.FakeInStraight;

        if (!isDriftZoneCamera) {
            //aim for a different chasecam dist when accelerating
            bool careening = (TargetCarController.Inputs.Throttle && !TargetCarController.RaceFinished) || !TargetCarController.GetHumanPlayer();

            if (careening && !TargetCarController.Inputs.Handbrake && !TargetCarController.OnStartLine()) {
                // The factor is 1 when the drift angle is at or below MinAng and 0 at or above
                // MaxAng, linear in between. For example, Min 10, Max 30 and a drift of 20 give
                // 0.5.
                float throttleDamping = Mathf.Clamp01((Params.Camera.StraightZoneCameraDistThrottleMaxAng - Mathf.Abs(TargetCarController.VisualDriftAngle)) /
                                                    (Params.Camera.StraightZoneCameraDistThrottleMaxAng - Params.Camera.StraightZoneCameraDistThrottleMinAng));
                float thrustForce = Mathf.Min(TargetCarController.GetStraightZoneAccelerationForce(TargetCarController.SpeedMPH) * Params.Camera.StraightZoneCameraDistThrottleForce, Params.Camera.StraightZoneCameraDistThrottleMaxForce);
                // The target grows each step by the capped, damped thrust and never exceeds
                // StraightZoneCameraDistMax.
                TargetCameraDist = Mathf.Min(TargetCameraDist + thrustForce * throttleDamping, Params.Camera.StraightZoneCameraDistMax);
            } else {
                float coastForce = Params.Camera.StraightZoneCameraDistCoastingForce;
                // Coasting shrinks the target by a fixed step, down to StraightZoneCameraDistMin.
                TargetCameraDist = Mathf.Max(TargetCameraDist - coastForce, Params.Camera.StraightZoneCameraDistMin);
            }
        } else {
            // The target steps toward DriftZoneCameraDist from either side and is clamped so it
            // never overshoots.
            if (TargetCameraDist > Params.Camera.DriftZoneCameraDist) {
                TargetCameraDist = Mathf.Max(TargetCameraDist - Params.Camera.DriftZoneCameraDistForce, Params.Camera.DriftZoneCameraDist);
            } else {
                TargetCameraDist = Mathf.Min(TargetCameraDist + Params.Camera.DriftZoneCameraDistForce, Params.Camera.DriftZoneCameraDist);
            }
        }

        // Quick blend to target camera distance
        CameraDist += (TargetCameraDist - CameraDist) * Params.Camera.CameraDistDamping;

        // Make sure bigger/taller cars have bigger chasecam distance to accommodat for angling when the cams are rotated.
        // Bigger cars seem further away compared to smaller cars than they appear when the camera is directly behind
        float dist = TargetCarController.LocalSplineAnchor.z - TargetCarController.LocalBounds.min.z;
        // The gap is lengthened by the distance from the target's spline anchor back to its rear
        // bound, scaled by ChaseCamCarLengthWeighting.
        CameraDistIncludingCarSize = CameraDist + dist * Params.Camera.ChaseCamCarLengthWeighting;

        // Update spline dist
        SplineDistance = TargetCarController.SplineDistance - CameraDistIncludingCarSize;

        // Maintain loop condition        
        SplineDistance = SplineData.ModSplineDist(SplineDistance);
    }

    private void UpdateCarPos() {
        CarRotation = Quaternion.Euler(0f, SplineAngle, 0f);

        // Height is flattened to y=0, and only the horizontal spline position is used.
        CarPosition = new Vector3(SplinePos.x, 0f, SplinePos.z);

        if (SplineData.Lane == CarSplineData.eLane.Left || SplineData.Lane == CarSplineData.eLane.Right) {
            // For example, a TrackWidth of 10 and a TrackWidthScale of 0.25 move the object 2.5
            // units right in the right lane, or left in the left lane.
            float trackWidthScale = TargetCarController.TrackWidth * Params.Camera.TrackWidthScale;

            bool isRightLane = SplineData.Lane == CarSplineData.eLane.Right;
            trackWidthScale = !isRightLane ? -trackWidthScale : trackWidthScale;

            CarPosition += SplineRight * trackWidthScale;
        }

        // Make sure bigger/taller cars have bigger front-middle offset
        CarPosition -= CarRotation * FrontMiddleOffset;

        // When physics is cheap, the transform is written later from VisualUpdate instead of here.
        if (!DeviceQuality.CheapCarPhysics) {
            CallTimer.Call(SetCarPositionDelegate);
        }
    }
    private float GetCarRotation() {
        Vector3 forwards = transform.forward;
        // This is the object's own yaw in degrees, measured the same way as SplineAngle.
        return Mathf.Atan2(forwards.x, transform.forward.z) * Mathf.Rad2Deg;
    }
}
