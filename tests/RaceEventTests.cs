using System.Collections.Generic;
using GameSparks.Api.Responses;
using GameSparks.Core;
using Xunit;

[Collection("EngineLoop")]
public partial class RaceEventTests
{
    [Fact]
    public void PrizesToAwardAreReadFromTheServersAnswerInOrder()
    {
        var topDown = new Dictionary<string, object>
        {
            { "EventName", "WeekendB" }, { "LocalisedTextTag", "TEXT_EVENT_WEEKEND" }, { "AwardType", "TopDown" }, { "PlayerRank", 3.0 },
            { "PrizeBand", new Dictionary<string, object> { { "GoalTarget", "5" },
                { "Prizes", new List<object>
                {
                    new Dictionary<string, object> { { "PrizeType", "Cash" }, { "PrizeValue", "25000" } },
                    new Dictionary<string, object> { { "PrizeType", "Blueprint" }, { "PrizeValue", "Zeta/GT" }, { "BlueprintOrProPackCount", 2.0 } },
                } } } },
        };
        var goal = new Dictionary<string, object>
        {
            { "EventName", "MonthlyA" }, { "AwardType", "EventGoal" },
            { "PrizeBand", new Dictionary<string, object> { { "Goal", "WinRaces" }, { "GoalTarget", "10" } } },
        };
        var response = new LogEventResponse(new GSData(new Dictionary<string, object>
        {
            { "scriptData", new Dictionary<string, object> { { "prizes", new List<object> { topDown, goal } } } },
        }));

        List<EventPrize> prizes;
        Assert.True(EventPrize.ExtractEventPrizes(response, "prizes", out prizes));
        prizes.Sort();

        Assert.Equal(new[] { "MonthlyA", "WeekendB" }, prizes.ConvertAll(p => p.EventName));
        EventPrize weekend = prizes[1];
        Assert.Equal(3, weekend.PlayerRank);
        Assert.Equal(eRaceEventPrizeType.Cash, weekend.PrizeBand.Prizes[0].PrizeTypeEnum);
        Assert.Equal(eRaceEventPrizeType.Blueprint, weekend.PrizeBand.Prizes[1].PrizeTypeEnum);
        Assert.Equal(2, weekend.PrizeBand.Prizes[1].BlueprintOrProPackCount);
        Assert.True(PrizeBand.Equal(prizes[0].PrizeBand, new PrizeBand { Goal = "WinRaces", GoalTarget = "10" }));

        Assert.False(EventPrize.ExtractEventPrizes(new LogEventResponse(new GSData()), "prizes", out prizes));
        Assert.Empty(prizes);
    }
}
