/*
 * Moves one car's race state between the two players. On the sending proxy, each DoUpdate writes
 * frame number, spline distance, speed, drift angle and drift angular velocity to the real-time
 * session once per WriteInterval, when connected and not facing a bot. On a receiving proxy,
 * OnReadGameSparksStream decodes those packets, drops ones too old or too far ahead, and stores
 * them sorted by race frame. Each DoUpdate then prunes stale packets, lerps between a pair around
 * the local frame and hands the result to the car's networking component. It also marks the
 * opponent launched once a packet shows it past the start line, or once racing starts with no
 * packets at all.
 */
using GameSparks.RT;
using System.Collections.Generic;
using UnityEngine;

[DebuggableClass(DebugPanelFlags.StaticOnly)]
public class NetProxy : MonoBehaviour
{
    /// <summary>
    /// True on the local car's proxy, where DoUpdate only writes packets; false means it only
    /// buffers and extrapolates received ones.
    /// </summary>
    [System.NonSerialized]
    public bool Sender = false;

    [System.NonSerialized]
    public CarController Controller = null;

    /// <summary>
    /// Set by StartedRacing and checked only when no packets are buffered, to force the opponent's
    /// launch.
    /// </summary>
    private bool Racing;
    /// <summary>
    /// Spline distance of the scene's StartLine, or 0 when none exists; the opponent counts as
    /// launched once past it.
    /// </summary>
    private float StartLineDistance;

    const int DataMaxCount = 2; // For our purposes, limited to two slots 
    const long LatestPacketTimestamp = -1;
    /// <summary>
    /// Used as an upper bound on t, which is measured in from-to packet gaps; e.g. packets at
    /// frames 100 and 106 with local frame 150 give t = 50/6 ≈ 8.3, capped to 6.
    /// </summary>
    [DebugEdit] 
    static float MaxExtrapolateDelta = 6f; // Maximum number of WriteInterval's to extrapolate

    const int OldDataTimeMS = 2000;      // If data is older than this many MS it is 'stale' and will be ignored    
    const int FutureDataTimeMS = 100;
    const int DataMaxCountRaceFrame = 25;
    const int FramesPerSecond = 60;
    const float FrameLengthMS = 1f / FramesPerSecond; // Seconds per frame at 60fps, 0.0167 s

    /// <summary>
    /// 60 * 2000 / 1000 = 120 frames; a packet this many frames behind the local frame is
    /// discarded.
    /// </summary>
    const int OldDataTimeRaceFrames = FramesPerSecond * OldDataTimeMS / 1000;
    /// <summary>
    /// Built from OldDataTimeMS too, so it also equals 120 frames.
    /// </summary>
    const int FutureDataTimeRaceFrames = FramesPerSecond * OldDataTimeMS / 1000;
    /// <summary>
    /// Stays -1 until the first DoUpdate; the old and future checks treat any frame of 0 or less as
    /// no clock and accept everything.
    /// </summary>
    int RaceFrame = -1;

    /// <summary>
    /// Kept sorted by RaceFrame ascending and capped at 25 entries by StoreRaceFrame.
    /// </summary>
    List<NetworkData> NetworkDatasRaceFrame = new List<NetworkData>(DataMaxCountRaceFrame);

    /// <summary>
    /// Static, so one value is shared by every proxy; each Awake overwrites it from the panic
    /// levers when they exist, e.g. 100 ms becomes 0.1 s.
    /// </summary>
    public static float WriteInterval = 0.1f;
    float WriteTimer = 0.0f;
    byte[] WriteBytes;

    byte[] ReadBytes;

    void Awake()
    {
        // Fixed buffers reused for every packet rather than allocated per packet.
        WriteBytes = new byte[256];
        ReadBytes = new byte[256];
        if (NetworkManager.PanicLevers != null)
        {
            WriteInterval = NetworkManager.PanicLevers.RTWriteIntervalMs / 1000f; // convert from ms to seconds
        }
    }

    void Start()
    {
        Racing = false;
        StartLineDistance = 0f;
        RaceFrame = -1;

        StartLine startLine = FindObjectOfType<StartLine>();
        if (startLine != null)
        {
            StartLineDistance = startLine.Distance;
        }
    }

    void OnDestroy()
    {
        Controller = null;
    }

    public void StartedRacing()
    {
        Racing = true;
    }

    public void DoUpdate(float splineLength, int raceFrame)
    {
        // Only positive frames are checked; a frame that fails to increase is logged but still
        // stored and used.
        if (raceFrame > 0 && raceFrame <= RaceFrame)
        {
            LogPackets(Severity.Error, "DoUpdate(raceFrame: {0}) but raceFrame < 0, or not incrementing! RaceFrame: {1}", raceFrame, RaceFrame);
        }

        RaceFrame = raceFrame;

        // RaceFrame must be updated first, because extrapolation and the packet header both read
        // it.
        ExtrapolatePositionsRaceFrame(splineLength);
        WriteToGameSparksStream();
    }

    /// <summary>
    /// Any exception while decoding is caught and logged, so one bad packet does not escape to the
    /// caller.
    /// </summary>
    public void OnReadGameSparksStream(int opCode, int sender, System.IO.Stream stream, int length)
    {
        try
        {
            if (opCode == NetworkCommands.CarPosition.Code)
            {
                // A packet that fails validation against the CarPosition field sizes is dropped.
                if ( !GSRTHelper.ReadBytesFromStreamAndValidate( ReadBytes, NetworkCommands.CarPosition.DataSizes, stream, length ) )
                {
                    return;
                }

                NetworkData networkData = new NetworkData();

                // Fields are read in the order the writer emits them, the frame and then four
                // floats, each offset advanced by its DataSizes entry.
                uint offSet = 0;
                networkData.RaceFrame = BytesConverter.FromBytes.ToInt( ReadBytes, offSet );
                offSet += NetworkCommands.CarPosition.DataSizes[0];
                networkData.SplineDistance = BytesConverter.FromBytes.ToSingle( ReadBytes, offSet );
                offSet += NetworkCommands.CarPosition.DataSizes[1];
                networkData.SpeedMS = BytesConverter.FromBytes.ToSingle( ReadBytes, offSet );
                offSet += NetworkCommands.CarPosition.DataSizes[2];
                networkData.DriftAngle = BytesConverter.FromBytes.ToSingle( ReadBytes, offSet );
                offSet += NetworkCommands.CarPosition.DataSizes[3];
                networkData.DriftAngVel = BytesConverter.FromBytes.ToSingle( ReadBytes, offSet );
                offSet += NetworkCommands.CarPosition.DataSizes[4];

                OnReadGameSparksStreamRaceFrame(networkData);
            }
            else
            {
                LogPackets(Severity.Error, "Unrecognised opCode #2: {0}", opCode);
            }
        }       
        catch (System.Exception ex)
        {
            NetProxy.Log(Severity.Error, "OnReadGameSparksStream() in NetProxy threw exception: {0}", ex);
        }
    }

    void WriteToGameSparksStream()
    {
        // Only the sender who owns the NetProxy instance writes to GameSparks
        if (!Sender)
        {
            return;
        }
        // there is no gamesparks when playing against a pseudo opponent
        if (NetworkManager.IsOpponentBot())
        {
            return;
        }

        // Have to make sure we're connected to GS
        if (!NetworkManager.IsRTConnected())
        {
            Log(Severity.Warning, "GSRT not ready");
            return;
        }

        IRTSession RTSession = NetworkManager.RTSession();

        // Subtracting the interval keeps the remainder, so sends average one per WriteInterval;
        // e.g. interval 0.1 with 0.06 s frames: 0.06, then 0.12 sends, leaving 0.02. At most one
        // packet goes out per call.
        WriteTimer += Time.deltaTime;
        if (WriteTimer >= WriteInterval)
        {
            WriteTimer -= WriteInterval;

            float thisSplineDistance = Controller.SplineDistance;
            float thisSpeedKPH = Controller.SpeedMS;
            float thisDriftAngle = Controller.DriftAngle;
            float thisDriftAngVel = Controller.DriftAngVel;

            LogPackets(Severity.Info, "WRITING: raceFrame {0} distance {1} drift {2} car: {3} proxy: {4}", RaceFrame, thisSplineDistance, thisDriftAngle, Controller.gameObject.name, gameObject.name);

            uint offSet = 0;
            // The race frame leads the packet so the receiver can order, deduplicate and age it.
            BytesConverter.ToBytes.Convert( WriteBytes, offSet, RaceFrame );
            offSet += NetworkCommands.CarPosition.DataSizes[0];
            BytesConverter.ToBytes.Convert( WriteBytes, offSet, thisSplineDistance );
            offSet += NetworkCommands.CarPosition.DataSizes[1];
            BytesConverter.ToBytes.Convert( WriteBytes, offSet, thisSpeedKPH );
            offSet += NetworkCommands.CarPosition.DataSizes[2];
            BytesConverter.ToBytes.Convert( WriteBytes, offSet, thisDriftAngle );
            offSet += NetworkCommands.CarPosition.DataSizes[3];
            BytesConverter.ToBytes.Convert( WriteBytes, offSet, thisDriftAngVel );
            offSet += NetworkCommands.CarPosition.DataSizes[4];

            var segment = new System.ArraySegment<byte>( WriteBytes, 0, (int)offSet );
            // Unreliable delivery means packets can be lost or arrive out of order, which the
            // receiver's sorting and staleness checks absorb.
            RTSession.SendBytes(NetworkCommands.CarPosition.Code, GameSparks.RT.GameSparksRT.DeliveryIntent.UNRELIABLE, segment);

            // Zeroed after sending so the next packet starts from an all-zero buffer.
            System.Array.Clear(WriteBytes, 0, WriteBytes.Length );
        }
    }

    /// <summary>
    /// Plain lerp without clamping, so t above 1 projects past to; e.g. from 10, to 20, t 1.5 gives
    /// 25.
    /// </summary>
    private float LinearExtrapolate(float from, float to, float t)
    {
        return (1 - t) * from + t * to;
    }

    public static void Log(Severity severity, string message, params object[] objects)
    {
        Debug.Log(severity, Topic.Network, message, objects);
    }

    public static void LogPackets(Severity severity, string message, params object[] objects)
    {
        Debug.Log(severity, Topic.NetPackets, message, objects);
    }

    /// <summary>
    /// Packets still go through when the local frame is below 0, because both filters accept
    /// everything before the clock starts.
    /// </summary>
    void OnReadGameSparksStreamRaceFrame(NetworkData networkData)
    {
        LogPackets(Severity.Info, "CarPosition.Code for: {0}: proxy: {1}, {2}.", Controller.name, this.name, networkData);

        if (RaceFrame < 0)
        {
            LogPackets(Severity.Error, "Receiving car postion when our frame is < 0: [{0}]!", RaceFrame);
        }

        // If the data is old by a certain time, dont add it
        if (DataIsOldRaceFrame(networkData.RaceFrame, RaceFrame))
        {
            LogPackets(Severity.Warning, "Discard car position from frame {0} as it older than {1} (frames). Frame now: {2}", networkData.RaceFrame, OldDataTimeRaceFrames, RaceFrame);
            return;
        }

        // If data is timestamped into the future, dont add it
        if (DataFromTheFutureRaceFrame(networkData.RaceFrame, RaceFrame))
        {
            LogPackets(Severity.Error, "Discard car position from frame {0} as from the future by more than {1} (frames). Frame now: {2}.", networkData.RaceFrame, FutureDataTimeRaceFrames, RaceFrame);
            return;
        }

        // RaceFrame is out frame locally netxRaceFrame - n is their frame one n*FrameLengthMS ago
        networkData.LatencyMS = (RaceFrame - networkData.RaceFrame) * FrameLengthMS; 
        StoreRaceFrame(networkData);
    }

    // Interpolation, Extrapolation
    enum eExtrapolationType
    {
        Linear,
        Quadratic,
        Cubic
    };

    eExtrapolationType Extrapolation = eExtrapolationType.Linear;

    /// <summary>
    /// Can turn false again once RemoveOldDataRaceFrame prunes every stored packet.
    /// </summary>
    public bool HasReceivedData
    {
	    get 
	    { 
            return NetworkDatasRaceFrame.Count > 0;
	    }
    }

    /// <summary>
    /// The list is ascending, so stale packets sit at the front and pruning stops at the first
    /// fresh one.
    /// </summary>
    void RemoveOldDataRaceFrame()
    {
        while (NetworkDatasRaceFrame.Count > 0)
        {
            if (DataIsOldRaceFrame(NetworkDatasRaceFrame[0].RaceFrame, RaceFrame))
            {
                NetworkDatasRaceFrame.RemoveAt(0);
            }
            else
            {
                break;
            }
        }
    }


    /// <summary>
    /// Future when the packet is more than 120 frames ahead; e.g. at frame 300 a packet from 421 is
    /// dropped, one from 420 is kept.
    /// </summary>
    bool DataFromTheFutureRaceFrame(int dataTimeRaceFrame, int nowRaceFrame)
    {
        if (nowRaceFrame <= 0)
        {
            return false;
        }
        int timeDifferenceRaceFrame = nowRaceFrame - dataTimeRaceFrame; // e.g. 120-119 = 1
        return (timeDifferenceRaceFrame < -FutureDataTimeRaceFrames);   // e.g. 1 < -120
    }

    /// <summary>
    /// Old when local minus packet frame is at least 120; e.g. at frame 300 a packet from 180 is
    /// dropped, one from 181 is kept.
    /// </summary>
    bool DataIsOldRaceFrame(int dataTimeRaceFrame, int nowRaceFrame)
    {
        if (nowRaceFrame <= 0)
        {
            return false;
        }
        int timeDifferenceRaceFrame = nowRaceFrame - dataTimeRaceFrame;
        return (timeDifferenceRaceFrame >= OldDataTimeRaceFrames);
    }

    /// <summary>
    /// Duplicate frames are never stored: only a repeat of frame 0 at index 0 replaces the stored
    /// copy, and any other repeat is dropped. When 25 packets are held, the new one is added, the
    /// list sorted and the lowest frame removed, so a packet older than all stored ones removes
    /// itself.
    /// </summary>
    public void StoreRaceFrame(NetworkData networkData)
    {
        int existingIdx = NetworkDatasRaceFrame.FindIndex(storedData => storedData.RaceFrame == networkData.RaceFrame);
        if (existingIdx >= 0)
        {
            // we do not want multiple entries with the same framecount 
            if (networkData.RaceFrame == 0 && existingIdx == 0)  // 1st received 
            {
                NetworkDatasRaceFrame[existingIdx] = networkData; // overwrite with the latest iteration
            }
            else
            {
                Log(Severity.Info, "new data: {0}: has same frame as stored data: {1}: count: {2} Wtf?!", networkData, NetworkDatasRaceFrame[existingIdx], NetworkDatasRaceFrame.Count);
            }
            return;
        }

        if (NetworkDatasRaceFrame.Count < DataMaxCountRaceFrame)
        {
            NetworkDatasRaceFrame.Add(networkData);
            // Sorting after every add keeps the ascending order that pruning and the pair search
            // rely on.
            NetworkDatasRaceFrame.Sort((x, y) => x.RaceFrame.CompareTo(y.RaceFrame));
        }
        else
        {
            NetworkDatasRaceFrame.Add(networkData);
            NetworkDatasRaceFrame.Sort((x, y) => x.RaceFrame.CompareTo(y.RaceFrame));
            NetworkDatasRaceFrame.RemoveAt(0);
        }
    }

    /// <summary>
    /// Runs only on receiving proxies. The Quadratic and Cubic cases only log, leaving the flag
    /// false and all values 0, which are still passed to the controller.
    /// </summary>
    void ExtrapolatePositionsRaceFrame(float splineLength)
    {
        if (!Sender)
        {
            bool useNetworkSplineDistance = false;
            float extrapolatedSplineDistance = 0f;
            float extrapolatedSpeed = 0f;
            float extrapolatedDriftAngle = 0f;
            float extrapolatedDriftAngVel = 0f;

            RemoveOldDataRaceFrame();
            switch (Extrapolation)
            {
                case eExtrapolationType.Linear:
                    useNetworkSplineDistance = LinearExtrapolateRaceFrame(ref extrapolatedSplineDistance, ref extrapolatedSpeed, ref extrapolatedDriftAngle, ref extrapolatedDriftAngVel, splineLength);
                    break;
                case eExtrapolationType.Quadratic:
                    Log(Severity.Error, "#2 Quadratic Interpolation is not currently supported");
                    break;
                case eExtrapolationType.Cubic:
                    Log(Severity.Error, "#2 Cubic Interpolation is not currently supported");
                    break;
            }

            if (Controller == null)
            {
                Log(Severity.Error, "RaceController is null ?!");
                return;
            }

            Controller.Networking.UpdateNetworkExtrapolation(useNetworkSplineDistance, extrapolatedSplineDistance, extrapolatedSpeed, extrapolatedDriftAngle, extrapolatedDriftAngVel);

            UpdateOpponentLaunchStateRaceFrame(useNetworkSplineDistance);
        }
    }

    /// <summary>
    /// Needs at least two packets. Scans from the newest for the latest packet older than the local
    /// frame; if a newer one follows, it interpolates between them, otherwise it extrapolates from
    /// the previous pair. E.g. stored frames 100, 106, 112: at local frame 110 it uses 106 to 112
    /// with t = 4/6 ≈ 0.67; at 120 it uses 106 to 112 with t = 14/6 ≈ 2.33. No packet older than
    /// the local frame means not found.
    /// </summary>
    bool LinearExtrapolateRaceFrame(
        ref float extrapolatedSplineDistance,
        ref float extrapolatedSpeed,
        ref float extrapolatedDriftAngle,
        ref float extrapolatedDriftAngVel,
        float splineLength)
    {
        if (NetworkDatasRaceFrame.Count < 2)
        {
            return false;
        }

        bool found = false;
        NetworkData from = new NetworkData();
        NetworkData to = new NetworkData();
        for (int i = (NetworkDatasRaceFrame.Count - 1); i >= 0; --i)
        {
            var data = NetworkDatasRaceFrame[i];
            if (data.RaceFrame < RaceFrame)
            {
                if (i < (NetworkDatasRaceFrame.Count - 1))
                {
                    to = NetworkDatasRaceFrame[i + 1];
                    from = NetworkDatasRaceFrame[i];
                    found = true;
                    break;
                }
                else if (i > 0)
                {
                    to = NetworkDatasRaceFrame[i];
                    from = NetworkDatasRaceFrame[i - 1];
                    found = true;
                    break;
                }
            }
        }

        if (!found)
        {
            // Can get this on a bad internet connection, OK not to have fresh data so just don't move the car
            Log(Severity.Info, "Eh? Good network data not available. Them: {0} -> us {1} -> them: {2}. We have {3} frames", from.RaceFrame, RaceFrame, to.RaceFrame, NetworkDatasRaceFrame.Count);
            return false;
        }

        // prevent div by zero, this should ensure it never happens
        if (to.RaceFrame - from.RaceFrame == 0)
        {
            Log(Severity.Error, "Both items of network data have the same timestamp: {0}. We have {1} frames", from.RaceFrame, NetworkDatasRaceFrame.Count);
            return false;
        }

        // t is always positive here, because from is older than the local frame and to is newer
        // than from; only the upper bound needs a cap.
        float t = (float)(RaceFrame - from.RaceFrame) / (to.RaceFrame - from.RaceFrame);
        t = Mathf.Min(t, MaxExtrapolateDelta);

        // When crossing a trackspline end point, our simple linera extrapolation has big issues, so this is an attempt to fix it...
        to.SplineDistance = MathUtils.NormaliseSplineDistance(to.SplineDistance, from.SplineDistance, splineLength);
        if (from.SplineDistance > to.SplineDistance)
        {
            Log(Severity.Error, "wtf?! network data is moving car backwards!? #1 {0} -> {1}", from.SplineDistance, to.SplineDistance);
        }

        extrapolatedSplineDistance = LinearExtrapolate(from.SplineDistance, to.SplineDistance, t);
        extrapolatedSpeed = LinearExtrapolate(from.SpeedMS, to.SpeedMS, t);
        extrapolatedDriftAngle = LinearExtrapolate(from.DriftAngle, to.DriftAngle, t);
        extrapolatedDriftAngVel = LinearExtrapolate(from.DriftAngVel, to.DriftAngVel, t);

        // Extrapolation can overshoot, so speed is floored at 0 and drift angle is kept within
        // -145 to 145.
        extrapolatedSpeed = Mathf.Max(extrapolatedSpeed, 0);

        extrapolatedDriftAngle = Mathf.Clamp(extrapolatedDriftAngle, -145f, 145f);

        return true;
    }

    /// <summary>
    /// Does nothing once the opponent has launched or against a bot. With buffered packets it sets
    /// launch only when extrapolation succeeded and the latest packet older than the local frame is
    /// past the start line; with none at all it forces launch once racing has begun.
    /// </summary>
    void UpdateOpponentLaunchStateRaceFrame(bool useNetworkSplineDistance)
    {
        if (Controller.Networking.HasOpponentLaunched())
        {
            return;
        }

        // ignore network features when playing against a pseudo opponent
        if (NetworkManager.IsOpponentBot())
        {
            return;
        }

        // The opponent must be more than 0.01 past the start line; e.g. a line at 5 needs a
        // distance above 5.01.
        float distanceBuffer = 0.01f;
        if (NetworkDatasRaceFrame.Count > 0)
        {
            if (useNetworkSplineDistance)
            {
                for (int i = (NetworkDatasRaceFrame.Count - 1); i >= 0; --i)
                {
                    var data = NetworkDatasRaceFrame[i];
                    if (data.RaceFrame < RaceFrame)
                    {
                        float splineDistance = data.SplineDistance;
                        if (splineDistance > (StartLineDistance + distanceBuffer))
                        {
                            Log(Severity.Info, "Good internet connection, opponent has launched");
                            Controller.Networking.SetOpponentLaunched(true);
                        }
                        break;
                    }
                }
            }
        }
        else
        {
            if (!Racing)
            {
                return;
            }

            Log(Severity.Warning, "Poor internet connection, set launched anyway.");
            Controller.Networking.SetOpponentLaunched(true);
        }
    }
}
