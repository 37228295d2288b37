using System.Collections.Generic;
using System.Reflection;
using GameSparks.RT;
using UnityEngine;
using Xunit;

// ServerClock and NetProxy.
// NetProxy's packets go through a GSRT session that the test connects (the stand-in's test server).
public class NetworkLinkTests
{
    [Fact]
    public void ServerClockCountsOnFromTheServersTime()
    {
        EngineLoop.Reset();

        ServerClock.Synchronise(1500000000, 0.25);
        Assert.True(ServerClock.ServerTimeValid);
        Assert.Equal(0.25, ServerClock.ServerTimeOffset);
        Assert.Equal(1500000000, ServerClock.ServerUnixTime);

        EngineLoop.Run(60, 1f / 30f);
        Assert.Equal(1500000002, ServerClock.ServerUnixTime);
        Assert.Equal(1500000002, ServerClock.ServerTime.ToUnixTimestamp());

        ServerClock.OnPaused(true);
        Assert.False(ServerClock.ServerTimeValid);
        ServerClock.OnPaused(false);
    }

    [Fact]
    public void ACarPositionPacketRoundTripsThroughNetProxysWriteAndRead()
    {
        EngineLoop.Reset();
        RTSession session = null;
        RTSession.TestServer = s => { session = s; s.Connect(1, 1, 2); };
        try
        {
            NetworkManager.Create();
            NetworkManager.ManuallySetGSRTDetails("opponent", "token", "host", 1234, 1);
            Assert.True(NetworkManager.IsRTConnectedToRival());

            var ours = new GameObject("Ours").AddComponent<CarController>();
            ours.SplineDistance = 345.5f;
            ours.SpeedMS = 41.25f;
            typeof(CarController).GetProperty("DriftAngle").SetValue(ours, -12.5f);
            typeof(CarController).GetProperty("DriftAngVel").SetValue(ours, 0.75f);
            var sender = ours.gameObject.AddComponent<NetProxy>();
            sender.Sender = true;
            sender.Controller = ours;

            EngineLoop.Run(1, NetProxy.WriteInterval);
            sender.DoUpdate(1000f, 12);
            RTPacket packet = Assert.Single(session.Sent);

            var theirs = new GameObject("Opponent").AddComponent<CarController>();
            var proxy = theirs.gameObject.AddComponent<NetProxy>();
            proxy.Controller = theirs;
            proxy.OnReadGameSparksStream(packet.OpCode, packet.Sender, packet.Stream, packet.StreamLength);

            var stored = (List<NetworkData>)typeof(NetProxy).GetField("NetworkDatasRaceFrame", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy);
            NetworkData data = Assert.Single(stored);
            Assert.Equal(12, data.RaceFrame);
            Assert.Equal(345.5f, data.SplineDistance);
            Assert.Equal(41.25f, data.SpeedMS);
            Assert.Equal(-12.5f, data.DriftAngle);
            Assert.Equal(0.75f, data.DriftAngVel);

            NetworkManager.LeaveRace();
            Assert.False(NetworkManager.IsRTConnected());
        }
        finally
        {
            RTSession.TestServer = null;
            NetworkManager.Destroy();
        }
    }
}
