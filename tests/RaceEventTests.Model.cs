using System;
using System.Collections.Generic;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;
using Xunit;

// The race event model (with Car, ProfileManager and ServerClock).
public partial class RaceEventTests
{
    const string ServerEvents = @"[
        { ""EventName"": ""WeekendB"", ""LocalisedTextTag"": ""TEXT_EVENT_WEEKEND"", ""Tag"": ""WEEKEND"", ""PartitionSize"": 50,
          ""EventType"": ""Time"", ""DisplayedClass"": ""B"", ""DisplayedPrize"": ""LargeCash"", ""SecondsVisibleBeforeStartDate"": 3600,
          ""TrackData"": [ { ""TrackName"": ""TrackDocks"", ""Laps"": 3 }, ""no track here"" ],
          ""Restrictions"": [ { ""Type"": ""Class"", ""Condition1"": ""B"" } ],
          ""EventGoals"": [ { ""Goal"": ""WinRaces"", ""GoalTarget"": ""5"", ""Prizes"": [ { ""PrizeType"": ""Cash"", ""PrizeValue"": ""1000"" } ] } ],
          ""NotificationData"": [ { ""SecondsBefore"": 600, ""When"": ""Start"", ""LocalisedNotificationText"": ""TEXT_SOON"" } ],
          ""StartDate"": 1000, ""EndDate"": 2000 },
        { ""EventName"": ""Newcomer League"", ""FTUEEvent"": true,
          ""Schedule"": { ""SpecificDates"": [ { ""Start"": 5000, ""End"": 9000 } ] } }
    ]";

    [Fact]
    public void ServerEventListIsParsedAndAMalformedTrackEntrySkipped()
    {
        List<RaceEvent> events = RaceEventParser.ExtractRaceEventData(ServerEvents);

        Assert.Equal(2, events.Count);
        RaceEvent weekend = events[0];
        Assert.Equal("WeekendB", weekend.EventName);
        Assert.Equal(eEventTag.WEEKEND.ToString(), weekend.Tag);
        Assert.Equal(50, weekend.PartitionSize);
        Assert.Equal(eRaceEventType.Time, weekend.EventType);
        Assert.Equal(eDisplayedClass.B, weekend.DisplayedClass);
        Assert.Equal(eDisplayedPrizeType.LargeCash, weekend.DisplayedPrize);
        Assert.Single(weekend.TrackData);
        Assert.Equal(3, weekend.TrackData[0].Laps);
        Assert.Equal(RaceEvent.Restriction.eType.Class, weekend.Restrictions[0].Type);
        Assert.Equal(eRaceEventPrizeType.Cash, weekend.EventGoals[0].Prizes[0].PrizeTypeEnum);
        Assert.Equal(RaceEventNotificationData.eWhen.Start, weekend.NotificationData[0].When);
        Assert.Equal(1000, weekend.Schedule.SpecificDates[0].Start);
        Assert.Equal(2000, weekend.Schedule.SpecificDates[0].End);

        Assert.True(events[1].FTUEEvent);
        Assert.True(events[1].IsNewcomerLeague());
        Assert.Equal(9000, events[1].Schedule.SpecificDates[0].End);
    }

    [Fact]
    public void RepeatingScheduleGivesTheCurrentOrNextWeekendWindow()
    {
        var data = new GSData(new Dictionary<string, object>
        {
            { "RepeatingDates", new List<object> { new Dictionary<string, object>
                {
                    { "RepeatingTimeFrame", new Dictionary<string, object> { { "Start", Unix(2026, 12, 7, 0) }, { "End", Unix(2027, 1, 4, 0) } } },
                    { "RepeatingDays", new List<object> { "Saturday", "Sunday" } },
                    { "TimeFramePerDay", new Dictionary<string, object> { { "Start", 10.0 * 60 }, { "End", 20.0 * 60 } } },
                } } },
        });
        var schedule = new EventSchedule();
        schedule.Extract(data);

        int start, end;
        Assert.True(schedule.GetCurrentOrNextStartAndEndTimes((int)Unix(2026, 12, 9, 12), out start, out end));
        Assert.Equal((int)Unix(2026, 12, 12, 10), start);
        Assert.Equal((int)Unix(2026, 12, 12, 20), end);

        Assert.True(schedule.GetCurrentOrNextStartAndEndTimes((int)Unix(2026, 12, 13, 15), out start, out end));
        Assert.Equal((int)Unix(2026, 12, 13, 10), start);
        Assert.Equal((int)Unix(2026, 12, 13, 20), end);

        Assert.False(schedule.GetCurrentOrNextStartAndEndTimes((int)Unix(2027, 1, 3, 21), out start, out end));
    }

    [Fact]
    public void LadderEventGivesItsNextRaceAndPrizeSums()
    {
        ProfileManager.Reload();
        var ladderEvent = new LadderRaceEvent { EventName = "LadderB", Ladder = new Ladder() };
        foreach (int gold in new[] { 10, 20, 30 })
        {
            ladderEvent.Ladder.LadderRaces.Add(new LadderRace { OpponentName = "Rival" + gold, PrizeGold = gold });
        }
        ProfileManager.PlayerProfile.LadderProgressData["LadderB"] = 1;

        Assert.Equal(3, ladderEvent.Length);
        Assert.Equal("Rival20", ladderEvent.GetNextLadderRace().OpponentName);
        Assert.Equal(60, ladderEvent.GetSumOfLadderPrizes());
        Assert.Equal(10, ladderEvent.GetSumOfLadderPrizesAlreadyWon());

        ProfileManager.PlayerProfile.LadderProgressData["LadderB"] = 3;
        Assert.Null(ladderEvent.GetNextLadderRace());
        Assert.Equal("Rival30", ladderEvent.GetNextOrFinalLadderRace().OpponentName);
    }

    [Fact]
    public void EnteringAnEventInAnIneligibleCarIsRefusedWithTheBrokenRestrictions()
    {
        ProfileManager.Reload();
        var car = new Car(new CarInventoryInstance());
        car.CarInstance.Item.ModelData = new CarInventoryModel { Class = "C", Manufacturer = "Zeta" };
        car.CarInstance.Item.Rarity = Car.Rarity.Common.ToString();
        car.CarInstance.Status.CarUpgradeStatus = new CarUpgradeStatus();
        ProfileManager.PlayerProfile.OwnedCars.Clear();
        ProfileManager.PlayerProfile.OwnedCars.Add(car);
        ProfileManager.PlayerProfile.ActiveCarIndex = 0;

        var raceEvent = new RaceEvent { EventName = "RareB" };
        raceEvent.Restrictions.Add(new RaceEvent.Restriction { Type = RaceEvent.Restriction.eType.Class, Condition1 = "B" });
        raceEvent.Restrictions.Add(new RaceEvent.Restriction { Type = RaceEvent.Restriction.eType.Rarity, Condition1 = "Rare" });
        raceEvent.Restrictions.Add(new RaceEvent.Restriction { Type = RaceEvent.Restriction.eType.Manufacturer, Condition1 = "Zeta" });
        RaceEventManager.SetCurrentRaceEvent(raceEvent);

        Assert.Equal(eEligibilityFlags.WrongClass | eEligibilityFlags.WrongRarity, RaceEventManager.CurrentRaceEventBase.GetPlayerEligibilityInActiveCar());
        Assert.False(raceEvent.IsPlayerEligibleInAnyOwnedCar());
        Assert.False(RaceEventManager.IsEligibleForEvent());

        car.CarInstance.Item.ModelData.Class = "B";
        car.CarInstance.Item.Rarity = Car.Rarity.Rare.ToString();
        Assert.Equal(eEligibilityFlags.Eligible, RaceEventManager.CurrentRaceEventBase.GetPlayerEligibilityInActiveCar());
    }

    [Fact]
    public void ALadderWithNoClassRestrictionHasNoDifficulty()
    {
        ProfileManager.Reload();
        var car = new Car(new CarInventoryInstance());
        car.CarInstance.Item.ModelData = new CarInventoryModel { Class = "B" };
        car.CarInstance.Status.CarUpgradeStatus = new CarUpgradeStatus();
        ProfileManager.PlayerProfile.OwnedCars.Clear();
        ProfileManager.PlayerProfile.OwnedCars.Add(car);
        ProfileManager.PlayerProfile.ActiveCarIndex = 0;
        var ladderEvent = new LadderRaceEvent { EventName = "LadderOpen", Ladder = new Ladder() };
        ladderEvent.Ladder.LadderRaces.Add(new LadderRace { OpponentName = "Rival" });
        RaceEventManager.SetCurrentRaceEvent(ladderEvent);

        Assert.Equal(eDifficulty.NotAvailable, SimpleSingleton<LadderDifficulty>.Instance.CalculateDifficulty());
    }

    [Fact]
    public void UnawardedPrizesAreFoundInTheServersAnswer()
    {
        EngineLoop.Reset();
        ProfileManager.Reload();
        GS.TestResponder = request => request.GetString("eventKey") == "EventPrizeHandler_1_050"
            ? new GSRequestData("{\"@class\":\".LogEventResponse\",\"scriptData\":{\"prizes\":["
                + "{\"EventName\":\"WeekendB\",\"AwardType\":\"TopDown\",\"PlayerRank\":2,\"PrizeBand\":{\"GoalTarget\":\"3\",\"Prizes\":[{\"PrizeType\":\"Gold\",\"PrizeValue\":\"50\"}]}},"
                + "{\"EventName\":\"WeekendB\",\"AwardType\":\"EventGoal\",\"PrizeBand\":{\"Goal\":\"WinRaces\",\"GoalTarget\":\"5\",\"Prizes\":[{\"PrizeType\":\"Cash\",\"PrizeValue\":\"1000\"}]}}]}}")
            : null;

        bool? prizesToAward = null;
        EventPrizeManager.PrizesToAward(found => prizesToAward = found);
        for (int i = 0; i < 30 && prizesToAward == null; i++)
        {
            EngineLoop.Frame(1f / 30f);
        }
        GS.TestResponder = null;

        // the goal prize was awarded by the server already; the leaderboard place is left for the prize screen
        Assert.True(prizesToAward);
        EventPrize prize = Assert.Single(EventPrizeManager.GetUnawardedPrizes());
        Assert.Equal("TopDown", prize.AwardType);
        Assert.Equal(2, prize.PlayerRank);
        Assert.Equal(eRaceEventPrizeType.Gold, prize.PrizeBand.Prizes[0].PrizeTypeEnum);
        Assert.True(EventPrizeManager.CashAwarded);

        // goals the player has won but not yet been given come with the player's event data
        var goals = new LogEventResponse(new GSRequestData("{\"scriptData\":{\"unawardedGoals\":["
            + "{\"EventName\":\"WeekendB\",\"AwardType\":\"EventGoal\",\"PrizeBand\":{\"Goal\":\"WinRaces\",\"GoalTarget\":\"5\"}}]}}"));
        CurrentEventPrizeManager.Instance.UpdateCurrentEventGoals(goals);
        EventPrize goal = Assert.Single(CurrentEventPrizeManager.Instance.UnawardedPrizes);
        CurrentEventPrizeManager.Instance.RemoveAwardedGoal("WeekendB", goal.PrizeBand);
        Assert.Empty(CurrentEventPrizeManager.Instance.UnawardedPrizes);
    }

    static double Unix(int year, int month, int day, int hour)
    {
        return new DateTime(year, month, day, hour, 0, 0, DateTimeKind.Utc).ToUnixTimestamp();
    }
}
