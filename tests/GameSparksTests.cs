#pragma warning disable CS0649
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using LitJson;
using UnityEngine;
using Xunit;

public class GameSparksTests
{
    class MappedCosts
    {
        public int FreeSlots;
        public float Multiplier;
        public int[] SlotCosts;
        public List<string> Names;
        public MappedTracking Tracking;
        [JsonInclude] private long hiddenTotal;
        [JsonIgnore] public string Skipped = "kept";
        private int notIncluded = 7;

        public long HiddenTotal { get { return hiddenTotal; } }
        public int NotIncluded { get { return notIncluded; } }
    }

    class MappedTracking
    {
        public int Races;
    }

    [Fact]
    public void GSDataMapperFillsAnObjectFromServerJson()
    {
        var data = new GSRequestData("{\"FreeSlots\":2,\"Multiplier\":1.5,\"SlotCosts\":[100,250],\"Names\":[\"a\",\"b\"],"
            + "\"Tracking\":{\"Races\":12},\"hiddenTotal\":9000,\"Skipped\":\"server\",\"notIncluded\":1}");

        MappedCosts costs = new GSDataMapper().Map<MappedCosts>(data);

        Assert.Equal(2, costs.FreeSlots);
        Assert.Equal(1.5f, costs.Multiplier);
        Assert.Equal(new[] { 100, 250 }, costs.SlotCosts);
        Assert.Equal(new List<string> { "a", "b" }, costs.Names);
        Assert.Equal(12, costs.Tracking.Races);
        Assert.Equal(9000L, costs.HiddenTotal);
        Assert.Equal("kept", costs.Skipped);
        Assert.Equal(7, costs.NotIncluded);
        Assert.Equal(12, data.GetGSData("Tracking").ToObject<MappedTracking>().Races);
    }

    [Fact]
    public void ALogEventRequestComesBackAsATimeoutErrorWithNoServer()
    {
        EngineLoop.Reset();
        GS.TestResponder = null;
        LogEventResponse awaited = null;
        IEnumerator<YieldInstruction> waiting = new LogEventRequest()
            .SetEventKey("PlayerGetRank")
            .SetEventAttribute("wantTeam", "True")
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.DefaultTimeout)
            .AwaitResponse("rank query", response => awaited = response);
        while (waiting.MoveNext())
        {
            EngineLoop.Frame(0.1f);
        }

        Assert.True(awaited.HasErrors);
        Assert.True(awaited.IsTimeout());
        Assert.Null(awaited.ScriptData);

        LogEventResponse logged = null;
        new LogEventRequest().SetEventKey("CurrencyHandler").SetEventAttribute("amount", 5).LogResponse(response => logged = response);
        Assert.Null(logged);
        EngineLoop.Frame(0.1f);

        Assert.True(logged.HasErrors);
        Assert.Equal("timeout", logged.Errors.GetString("error"));
    }
}
