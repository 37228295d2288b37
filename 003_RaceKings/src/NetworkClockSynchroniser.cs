using System;
using System.Collections;
using UnityEngine;

// Measures the difference between our clock and the host's over GSRT (op codes 200-203).
// The host sends Initiate, the client answers with its time, the host sends the client's offset in ClockSynch
// and the client confirms with ClockSynchComplete.
public class NetworkClockSynchroniser : MonoBehaviour
{
    private const float ClockSyncTimeout = 10.0f;

    private byte[] WriteBytes;
    private byte[] ReadBytes;

    private double SentTime;
    private byte RespondedSequence;
    private double BestRoundTrip;
    private double BestClientOffset;
    private bool Complete;

    // Host time minus our time (0 on the host).
    public double HostClockOffset { get; private set; }

    private void Awake()
    {
        WriteBytes = new byte[64];
        ReadBytes = new byte[64];
    }

    private static double Now()
    {
        return Time.realtimeSinceStartup;
    }

    public IEnumerator StartClockSyncCoroutine(GenericStatus status)
    {
        Complete = false;

        if (!NetworkManager.IsRTConnectedToRival())
        {
            Debug.LogError(Topic.Clock, "StartClockSyncCoroutine() without a rival: {0}", NetworkManager.DebugRTSessionStatus());
            status.Set(eGenericStatus.Fail);
            yield break;
        }

        GenericStatus workerStatus = new GenericStatus();
        GenericStatus timeoutStatus = new GenericStatus();
        yield return StartCoroutine(Logic.OrCoroutine(this, workerStatus, HostSyncWorker(workerStatus), timeoutStatus, Logic.TimeoutEnsureRivalCoroutine(timeoutStatus, ClockSyncTimeout)));

        status.Set(workerStatus.Value);
    }

    public IEnumerator WaitForClockSyncCoroutine(GenericStatus status)
    {
        if (!NetworkManager.IsRTConnectedToRival())
        {
            Debug.LogError(Topic.Clock, "WaitForClockSyncCoroutine() without a rival: {0}", NetworkManager.DebugRTSessionStatus());
            status.Set(eGenericStatus.Fail);
            yield break;
        }

        GenericStatus workerStatus = new GenericStatus();
        GenericStatus timeoutStatus = new GenericStatus();
        yield return StartCoroutine(Logic.OrCoroutine(this, workerStatus, WaitForComplete(workerStatus), timeoutStatus, Logic.TimeoutEnsureRivalCoroutine(timeoutStatus, ClockSyncTimeout)));

        status.Set(workerStatus.Value);
    }

    private IEnumerator HostSyncWorker(GenericStatus status)
    {
        HostClockOffset = 0;
        BestRoundTrip = double.MaxValue;
        BestClientOffset = 0;

        var initiate = NetworkCommands.ClockSynching.Initiate.DataSizes;
        for (byte sequence = NetworkCommands.ClockSynching.Initiate.FirstTestBit; sequence <= NetworkCommands.ClockSynching.Initiate.LastTestBit; sequence++)
        {
            RespondedSequence = NetworkCommands.ClockSynching.Initiate.ZeroByte;
            BytesConverter.ToBytes.Convert(WriteBytes, 0, sequence);
            BytesConverter.ToBytes.Convert(WriteBytes, initiate[0], NetworkCommands.ClockSynching.Initiate.ZeroByte);
            SentTime = Now();
            Send(NetworkCommands.ClockSynching.Initiate.Code, NetworkCommands.ClockSynching.Initiate.Readable, initiate);

            while (RespondedSequence != sequence)
                yield return null;
        }

        var synch = NetworkCommands.ClockSynching.ClockSynch.DataSizes;
        BytesConverter.ToBytes.Convert(WriteBytes, 0, BitConverter.DoubleToInt64Bits(-BestClientOffset));
        BytesConverter.ToBytes.Convert(WriteBytes, synch[0], NetworkCommands.ClockSynching.Initiate.LastTestBit);
        Send(NetworkCommands.ClockSynching.ClockSynch.Code, NetworkCommands.ClockSynching.ClockSynch.Readable, synch);

        yield return StartCoroutine(WaitForComplete(status));
    }

    private IEnumerator WaitForComplete(GenericStatus status)
    {
        while (!Complete)
            yield return null;

        status.Set(eGenericStatus.Success);
    }

    private void Send(int code, string readable, uint[] dataSizes)
    {
        GSRTHelper.SendCustomGSRTMessage(Topic.Clock, WriteBytes, code, readable, dataSizes);
        Array.Clear(WriteBytes, 0, WriteBytes.Length);
    }

    public void OnReadGameSparksStream(int opCode, int sender, System.IO.Stream stream, int length)
    {
        if (opCode == NetworkCommands.ClockSynching.Initiate.Code)
        {
            if (!GSRTHelper.ReadBytesFromStreamAndValidate(ReadBytes, NetworkCommands.ClockSynching.Initiate.DataSizes, stream, length))
                return;

            Complete = false;
            byte sequence = BytesConverter.FromBytes.ToByte(ReadBytes, NetworkCommands.ClockSynching.Initiate.Index);
            var sizes = NetworkCommands.ClockSynching.InitiateResponse.DataSizes;
            BytesConverter.ToBytes.Convert(WriteBytes, 0, BitConverter.DoubleToInt64Bits(Now()));
            BytesConverter.ToBytes.Convert(WriteBytes, sizes[0], sequence);
            Send(NetworkCommands.ClockSynching.InitiateResponse.Code, NetworkCommands.ClockSynching.InitiateResponse.Readable, sizes);
        }
        else if (opCode == NetworkCommands.ClockSynching.InitiateResponse.Code)
        {
            var sizes = NetworkCommands.ClockSynching.InitiateResponse.DataSizes;
            if (!GSRTHelper.ReadBytesFromStreamAndValidate(ReadBytes, sizes, stream, length))
                return;

            double clientTime = BitConverter.Int64BitsToDouble(BytesConverter.FromBytes.ToLong(ReadBytes, 0));
            byte sequence = BytesConverter.FromBytes.ToByte(ReadBytes, sizes[0]);
            double roundTrip = Now() - SentTime;
            if (roundTrip < BestRoundTrip)
            {
                BestRoundTrip = roundTrip;
                BestClientOffset = clientTime - (SentTime + roundTrip / 2);
            }
            RespondedSequence = sequence;
        }
        else if (opCode == NetworkCommands.ClockSynching.ClockSynch.Code)
        {
            if (!GSRTHelper.ReadBytesFromStreamAndValidate(ReadBytes, NetworkCommands.ClockSynching.ClockSynch.DataSizes, stream, length))
                return;

            HostClockOffset = BitConverter.Int64BitsToDouble(BytesConverter.FromBytes.ToLong(ReadBytes, 0));
            Complete = true;

            BytesConverter.ToBytes.Convert(WriteBytes, 0, true);
            Send(NetworkCommands.ClockSynching.ClockSynchComplete.Code, NetworkCommands.ClockSynching.ClockSynchComplete.Readable, NetworkCommands.ClockSynching.ClockSynchComplete.DataSizes);
        }
        else if (opCode == NetworkCommands.ClockSynching.ClockSynchComplete.Code)
        {
            if (!GSRTHelper.ReadBytesFromStreamAndValidate(ReadBytes, NetworkCommands.ClockSynching.ClockSynchComplete.DataSizes, stream, length))
                return;

            Complete = BytesConverter.FromBytes.ToBool(ReadBytes, 0);
        }
        else
        {
            Debug.LogError(Topic.Clock, "Unrecognised ClockSynching opCode {0} from {1}", opCode, sender);
        }
    }
}
