/// <summary>
/// One decoded car-position packet: the sender's race frame, spline distance, speed, drift angle
/// and drift angular velocity, plus a receiver-computed latency.
/// </summary>
public struct NetworkData
{
    public int RaceFrame;
    public float SplineDistance;
    public float SpeedMS;
    public float DriftAngle;
    public float DriftAngVel;
    public float LatencyMS;

    public override string ToString()
    {
        return string.Format("race frame: {0} spline distance: {1} speed: {2}ms drift angle: {3} drift ang vel: {4} latency: {5}", RaceFrame, SplineDistance, SpeedMS, DriftAngle, DriftAngVel, LatencyMS);
    }
}
