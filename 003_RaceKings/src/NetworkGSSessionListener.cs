/*
 * Receives GameSparks real-time session events and passes them on to the race's networking
 * components. Every connect, disconnect, ready and packet event first goes through
 * CheckConnections. Nothing is forwarded until DataExchanger, ClockSynchroniser, RaceController
 * and Betting are all assigned. Packets are routed by opcode category to exactly one handler. The
 * callbacks and component references are public fields that the owning code must set before events
 * arrive.
 */
using System;
using GameSparks.RT;
using UnityEngine;

public class NetworkGSSessionListener : IRTSessionListener {

    private const string GSRTInternalColour = "lightblue";
    private const string GSRTColour = "lightblue";

    public Action<bool> ReadyCallback;
    public Action<int> OnPlayerDisconnectedCallback;

    public NetProxy Proxy;
    public NetworkDataExchanger DataExchanger;
    public NetworkClockSynchroniser ClockSynchroniser;
    public NetworkRaceController RaceController;
    public NetworkBetting Betting;

    public void OnPlayerConnect(int peerId)
    {
        LogGSRT(Severity.Low, "OnPlayerConnect: peerId {0}: {1}", peerId, NetworkManager.DebugRTSessionStatus());

        // The check only logs missing components here; a newly connected peer causes no further
        // action.
        if (!CheckConnections()) return;
    }



    public void OnPlayerDisconnect(int peerId)
    {
        LogGSRT(Severity.Low, "OnPlayerDisconnect: peerId {0}: {1}", peerId, NetworkManager.DebugRTSessionStatus());

        // The disconnect callback fires only once all four checked components are set, so a peer
        // lost before they are wired up is never reported to the callback.
        if (!CheckConnections()) return;

        if (OnPlayerDisconnectedCallback != null) OnPlayerDisconnectedCallback(peerId);
    }



    public void OnReady(bool ready)
    {
        LogGSRT(Severity.Low, "OnReady -> ReadyCallback(ready: {0}: {1})", ready, NetworkManager.DebugRTSessionStatus());

        if (!CheckConnections()) return;

        if (ReadyCallback != null) ReadyCallback(ready);
    }



    /// <summary>
    /// Opcode categories are tested in this order and the first match wins, so an opcode recognised
    /// by two categories reaches only the earlier handler. Proxy and the UI reaction-times target
    /// are not covered by CheckConnections, so a null one silently drops its packets.
    /// </summary>
    public void OnPacket(RTPacket packet)
    {
        if (!CheckConnections()) return;

        if (NetworkCommands.CarPosition.IsCarPositionCommand(packet.OpCode))
        {
            if (Proxy != null) Proxy.OnReadGameSparksStream(packet.OpCode, packet.Sender, packet.Stream, packet.StreamLength);
        }
        else if (NetworkCommands.ClockSynching.IsClockSynchCommand(packet.OpCode))
        {
            if (ClockSynchroniser != null) ClockSynchroniser.OnReadGameSparksStream(packet.OpCode, packet.Sender, packet.Stream, packet.StreamLength);
        }
        else if (NetworkCommands.RaceController.IsRaceControllerCommand(packet.OpCode))
        {
            if (this.RaceController != null) this.RaceController.OnReadGameSparksStream(packet.OpCode, packet.Sender, packet.Stream, packet.StreamLength);
        }
        else if (NetworkCommands.Betting.IsBettingCommand(packet.OpCode))
        {
            if (Betting != null) Betting.OnReadGameSparksStream(packet.OpCode, packet.Sender, packet.Stream, packet.StreamLength);
        }
        else if (NetworkCommands.UI.IsUICommand(packet.OpCode))
        {
            if (UI.Instance != null && UI.Instance.ReactionTimes != null) UI.Instance.ReactionTimes.OnReadGameSparksStream(packet.OpCode, packet.Sender, packet.Stream, packet.StreamLength);
        }
        else
        {
            // Can't understand this command. Just output an error message. 
            LogGSRT(Severity.High, "Unrecognised opCode #1: {0}", packet.OpCode);
        }
    }



    private bool CheckProxy()
    {
        bool retVal = true;

        if (Proxy == null)
        {
            LogGSRT(Severity.High, "Proxy is null");
            retVal = false;
        }

        return retVal;
    }

    /// <summary>
    /// Every component is tested rather than stopping at the first null, so a single call logs all
    /// missing references at once. Proxy is not among them.
    /// </summary>
    private bool CheckConnections()
    {
        bool retVal = true;

        if (DataExchanger == null)
        {
            LogGSRT(Severity.High, "DataExchanger is null");
            retVal = false;
        }

        if (ClockSynchroniser == null)
        {
            LogGSRT(Severity.High, "ClockSynchroniser is null");
            retVal = false;
        }

        if (RaceController == null)
        {
            LogGSRT(Severity.High, "RaceController is null");
            retVal = false;
        }

        if (Betting == null)
        {
            LogGSRT(Severity.High, "Betting is null");
            retVal = false;
        }

        return retVal;
    }

    /// <summary>
    /// Messages from the RT library are discarded.
    /// </summary>
    public void HandleLogRT(string message)
    {
        // do nothing - RT logging should only happen in games where you want to use the RT stuff!
    }

    /// <summary>
    /// The colour tags are applied to the format string before Debug.Log fills in the arguments, so
    /// they wrap the whole formatted message.
    /// </summary>
    protected void LogGSRT(Severity severity, string message, params object[] objects)
    {
        Debug.Log(severity, Topic.GSRT, message.LogRichText(GSRTInternalColour), objects);
    }
}
