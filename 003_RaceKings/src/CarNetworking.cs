/*
 * Eases an opponent car's spline distance, speed and drift angles towards targets that arrive from
 * the network, so the local car follows the remote one without jumping. UpdateNetworkExtrapolation
 * stores the latest targets and whether the network drives the car. The UpdateCar* methods then
 * pull the caller's current values towards those targets with Mathf.SmoothDamp, and each quantity
 * keeps its own velocity field from frame to frame. This only happens while the real-time
 * connection is up, UseNetwork is set and OpponentCar is true. Otherwise the values pass through
 * unchanged.
 */
using UnityEngine;

public class CarNetworking : MonoBehaviour
{
    public NetProxy NetProxy;
    public bool OpponentCar = false;

    /// <summary>
    /// Runs once, when the type is first used: the 0.4 s distance blend time must be at least the
    /// proxy's write interval.
    /// </summary>
    static CarNetworking()
    {
        Debug.Assert(SplineDistanceSmoothTime >= NetProxy.WriteInterval, "CarNetworking." + nameof(SplineDistanceSmoothTime) + " must be >= NetProxy.WriteInterval");
    }

    public void DoFixedUpdate(float splineLength, int raceFrame)
    {
        // Unity's bool test on an object is false for an unassigned or destroyed proxy, so the
        // update is skipped rather than throwing.
        if (NetProxy)
        {
            NetProxy.DoUpdate(splineLength, raceFrame);
        }
    }

    /// <summary>
    /// Speed is blended first with a 0.004 s smooth time, which closes nearly the whole gap each
    /// frame, and the distance moves on from oldSplineDistance by that speed. The result is then
    /// eased toward the network distance over 0.4 s. Both refs are written only in the network
    /// case.
    /// </summary>
    public void UpdateCarSplineDistance(CarSplineData splineData, float oldSplineDistance, ref float currentSplineDistance, ref float currentSpeedMS)
    {
        if (!IsNetworkOpponentCar())
        {
            return;
        }

        if (NetworkManager.IsRTConnected() && UseNetwork && OpponentCar)
        {
            if (!splineData.Spline.IsInitialized)
            {
                Log(Severity.Error, "Spline not initialised!");
            }

            currentSpeedMS = Mathf.SmoothDamp(currentSpeedMS, ExtrapolatedSpeed, ref ExtrapolatedSpeedVelocity, SplineSpeedSmoothTime);
            currentSplineDistance = oldSplineDistance + currentSpeedMS * Time.deltaTime;

            // The advanced distance and the network target are normalised the same way, against
            // oldSplineDistance and the spline length, before they are blended.
            float splineLength = splineData.Spline.Length;
            currentSplineDistance = MathUtils.NormaliseSplineDistance(currentSplineDistance, oldSplineDistance, splineLength);
            ExtrapolatedSplineDistance = MathUtils.NormaliseSplineDistance(ExtrapolatedSplineDistance, oldSplineDistance, splineLength);

            float preInterpDist = currentSplineDistance;
            currentSplineDistance = Mathf.SmoothDamp(currentSplineDistance, ExtrapolatedSplineDistance, ref ExtrapolatedSplineDistanceVelocity, SplineDistanceSmoothTime);

            // This check only logs and clamps nothing. 120 mph is about 53.6 m/s, so with a 0.02 s
            // frame any move of more than about 1.07 m along the spline is reported.
            float MaxSpeed = MaxSpeedMPH * MathUtils.MPH2MS;
            float splineSpeed = (currentSplineDistance - oldSplineDistance) / Time.deltaTime;
            if (Mathf.Abs(splineSpeed) > MaxSpeed)
            {
                Log(Severity.Error, "FTL due to network speed: {0}mph: oldDist: {1}: preInterpDist: {2}, newDist: {3}: extrapolatedDist: {4}",
                        splineSpeed * MathUtils.MS2MPH, oldSplineDistance, preInterpDist, currentSplineDistance, ExtrapolatedSplineDistance);
            }
        }
    }

    public float UpdateCarDriftAngVel(float driftAngVel)
    {
        if (!IsNetworkOpponentCar())
        {
            return driftAngVel;
        }

        if (NetworkManager.IsRTConnected() && UseNetwork && OpponentCar)
        {
            // The 0.004 s smooth time makes the angular velocity follow the network value almost
            // at once, while the drift angle below eases over 0.4 s.
            driftAngVel = Mathf.SmoothDamp(driftAngVel, ExtrapolatedAngleVel, ref ExtrapolatedAngleVelVelocity, DriftAngVelSmoothTime);
        }

        return driftAngVel;
    }

    public float UpdateCarDriftAngle(float carDriftAngle)
    {
        if (!IsNetworkOpponentCar())
        {
            return carDriftAngle;
        }

        if (NetworkManager.IsRTConnected() && UseNetwork && OpponentCar)
        {
            carDriftAngle = Mathf.SmoothDamp(carDriftAngle, ExtrapolatedDriftAngle, ref ExtrapolatedDriftAngleVelocity, DriftAngleSmoothTime);
        }

        return carDriftAngle;
    }

    /// <summary>
    /// The targets stay in force until the next call. Only a change of mode is logged, and the
    /// SmoothDamp velocity fields are not reset here.
    /// </summary>
    public void UpdateNetworkExtrapolation(bool useNetwork, float extrapolatedSplineDistance, float extrapolatedSpeed, float extrapolatedDriftAngle, float extrapolatedDriftAngleVel)
    {
        if (UseNetwork != useNetwork)
        {
            Log(!UseNetwork ? Severity.Info : Severity.Info, "Use Spline distance and angle from {0}", !useNetwork ? "AI" : "Network");
        }

        UseNetwork = useNetwork;
        ExtrapolatedSplineDistance = extrapolatedSplineDistance;
        ExtrapolatedSpeed = extrapolatedSpeed;
        ExtrapolatedDriftAngle = extrapolatedDriftAngle;
        ExtrapolatedAngleVel = extrapolatedDriftAngleVel;
    }

    public bool IsNetworkOpponentCar()
    {
        return NetworkManager.IsRTConnected() && UseNetwork && OpponentCar;
    }

    public bool HasOpponentLaunched()
    {
        return OpponentLaunched;
    }

    public void SetOpponentLaunched(bool launched)
    {
        OpponentLaunched = launched;
    }

    string ProxyName()
    {
        if (NetProxy == null)
        {
            return "(null proxy)";
        }
        var controller = NetProxy.Controller;
        if (controller == null)
        {
            return "(null controller)";
        }
        // The controller's hash code is the cache key, so controller.name is read again only when
        // a controller with a different hash is attached.
        var hash = controller.GetHashCode();
        if (CachedProxyName == null || CachedProxyHash != hash)
        {
            CachedProxyName = controller.name;
            CachedProxyHash = hash;
        }
        return CachedProxyName;
    }

    private static void Log(Severity severity, string format, params object[] args)
    {
        // Messages ranked above Verbose are always written; Verbose and anything below it appear
        // only when the Net topic is enabled.
        if (severity > Severity.Verbose || Debug.Enabled(Topic.Net))
        {
            Debug.Log(severity, Topic.Net, format, args);
        }
    }

    [System.Diagnostics.Conditional("LOG_PACKETS")]
    static private void LogPackets(string format, params object[] args)
    {
        if (Debug.Enabled(Topic.Packets))
        {
        }
    }

    private float ExtrapolatedSplineDistance = 0.0f;
    private float ExtrapolatedSpeed = 0.0f;
    private float ExtrapolatedDriftAngle = 0.0f;
    private float ExtrapolatedAngleVel = 0.0f;

    private float ExtrapolatedSplineDistanceVelocity = 0.0f;
    private float ExtrapolatedDriftAngleVelocity = 0.0f;
    private float ExtrapolatedAngleVelVelocity = 0.0f;
    private float ExtrapolatedSpeedVelocity = 0.0f;

    private const float SplineDistanceSmoothTime = 0.4f;
    private const float SplineSpeedSmoothTime = 0.004f;
    private const float DriftAngleSmoothTime = 0.4f;
    private const float DriftAngVelSmoothTime = 0.004f;
    private const float MaxSpeedMPH = 120.0f;
    private bool UseNetwork = false;
    private bool OpponentLaunched = false;
    private string CachedProxyName;
    private int CachedProxyHash;
}
