using System.IO;
using UnityEngine;
using Xunit;

// ServerClock and NetProxy.
// NetProxy's own write needs a GSRT session, which the GameSparks stand-in never opens: the packet is written here in its layout.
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
    public void ACarPositionPacketIsReadByTheOpponentsProxy()
    {
        EngineLoop.Reset();
        var car = new GameObject("Opponent").AddComponent<CarController>();
        var proxy = car.gameObject.AddComponent<NetProxy>();
        proxy.Controller = car;

        // Op code 101 as NetProxy writes it: race frame, spline distance, speed, drift angle, drift angular velocity.
        var bytes = new byte[20];
        uint offset = 0;
        BytesConverter.ToBytes.Convert(bytes, offset, 12);
        offset += NetworkCommands.CarPosition.DataSizes[0];
        BytesConverter.ToBytes.Convert(bytes, offset, 345.5f);
        offset += NetworkCommands.CarPosition.DataSizes[1];
        BytesConverter.ToBytes.Convert(bytes, offset, 41.25f);
        offset += NetworkCommands.CarPosition.DataSizes[2];
        BytesConverter.ToBytes.Convert(bytes, offset, -12.5f);
        offset += NetworkCommands.CarPosition.DataSizes[3];
        BytesConverter.ToBytes.Convert(bytes, offset, 0.75f);

        Assert.False(proxy.HasReceivedData);
        proxy.OnReadGameSparksStream(NetworkCommands.CarPosition.Code, 2, new MemoryStream(bytes), bytes.Length);
        Assert.True(proxy.HasReceivedData);
    }
}
