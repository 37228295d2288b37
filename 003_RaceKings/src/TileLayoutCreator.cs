/*
 * Builds the event screen's TileLayout for one moment in time. RaceEventInfo takes an event's
 * current or next schedule window and derives Active, Visible and Upcoming from the timestamp. The
 * creator's constructor wraps every event, drops hidden ones, sets debug events aside and groups
 * the rest by tag, with each group sorted by start time. GetLayout then takes events for fixed
 * tags off those groups, picks row arrangements by which of them are visible or active, and
 * appends the upcoming, community link and debug sections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RaceEventInfo
{
    /// <summary>
    /// Event stays null, Active and Visible stay false, and because End equals Start, Valid is
    /// false.
    /// </summary>
    public RaceEventInfo()
    {
        // NB: This ensures an invalid event will sort last
        Start = Int32.MaxValue;
        End = Int32.MaxValue;
    }

    public RaceEventInfo(RaceEvent raceEvent, int timestamp)
    {
        Event = raceEvent;

        int start, end;
        Event.Schedule.GetCurrentOrNextStartAndEndTimes(timestamp, out start, out end);
        Start = start;
        End = end;

        // Once the window has ended both flags stay false; e.g. a window from 1000 to 2000 with
        // 300 seconds visible before start is visible from 700, active from 1000, and neither from
        // 2000 on.
        if (timestamp < End)
        {
            Active = (timestamp >= Start);

            int beforeStart = (Start - Event.SecondsVisibleBeforeStartDate);
            Visible = (timestamp >= beforeStart);
        }
    }

    public RaceEvent Event { get; private set; }
    public bool Active { get; private set; }
    public bool Visible { get; private set; }
    /// <summary>
    /// Visible but not yet started, which is the lead-in period set by
    /// SecondsVisibleBeforeStartDate.
    /// </summary>
    public bool Upcoming => Visible && !Active;
    public int Start { get; private set; }
    public int End { get; private set; }

    /// <summary>
    /// Also false for the default constructor's info, whose Start and End are equal.
    /// </summary>
    public bool Valid => End > Start;

    public override string ToString()
    {
        return string.Format("{0}: {1}, {2}, {3:u}", 
            ValueUtils.ToString(Event != null ? Event.EventName : null), Active ? "active" : "inactive", Visible ? "visible" : "invisible", Start.FromUnixTimestamp());
    }
}

public class TileLayoutCreator
{
    private int Timestamp;
    /// <summary>
    /// Visible non-debug events keyed by tag, with a null tag stored under the empty string;
    /// TakeEvent consumes each list from the front.
    /// </summary>
    Dictionary<string, List<RaceEventInfo>> EventsByTag;
    List<RaceEventInfo> DebugEvents;

    public TileLayoutCreator(List<RaceEvent> raceEvents, int timestamp)
    {
        Timestamp = timestamp;

        SortEventsByTag(raceEvents, timestamp);
    }

    public TileLayout GetLayout()
    {
        // TakeEvent removes what it returns, so each tag is read once here. A missing tag gives an
        // invalid info whose tile becomes a placeholder and marks the layout invalid.
        RaceEventInfo ftue = TakeEvent("FTUE");
        RaceEventInfo multiplayer = TakeEvent("MULTIPLAYER");
        if (!multiplayer.Valid)
        {
            Debug.LogWarning(Topic.Clerical, "Can't find MULTIPLAYER event");
        }

        RaceEventInfo weekend = TakeEvent("WEEKEND");
        RaceEventInfo monthly = TakeEvent("MONTHLY");

        List<RaceEventInfo> quickfireList = new List<RaceEventInfo>();

        // Each quickfire slot is added even when its tag is missing, so the list always holds
        // three entries and indexes 0 to 2 below stay in range.
        RaceEventInfo quickfireKeys = TakeEvent(eEventTag.QUICKFIRE_KEYS.ToString());
        quickfireList.Add(quickfireKeys);
        if (!quickfireKeys.Valid)
        {
            Debug.LogWarning(Topic.Clerical, "Can't find quickfire keys event");
        }

        RaceEventInfo quickfireDaily = TakeEvent(eEventTag.QUICKFIRE_DAILYMODEL.ToString());
        quickfireList.Add(quickfireDaily);
        if (!quickfireDaily.Valid)
        {
            Debug.LogWarning(Topic.Clerical, "Can't find quickfire daily model event");
        }

        RaceEventInfo quickfireC = TakeEvent(eEventTag.QUICKFIRE_CCLASS.ToString());
        quickfireList.Add(quickfireC);
        if (!quickfireC.Valid)
        {
            Debug.LogWarning(Topic.Clerical, "Can't find quickfire C class event");
        }

        // Orders by start time, and missing events, whose Start is Int32.MaxValue, go last, so the
        // earliest quickfire events fill the first slots.
        quickfireList.Sort((RaceEventInfo x, RaceEventInfo y) => x.Start.CompareTo(y.Start));

        // Monthly takes priority when it is active; otherwise weekend is used whether or not it is
        // active, and the branches below test its Active flag.
        RaceEventInfo activeMission = monthly.Active ? monthly : weekend;

        TileLayout layout = new TileLayout();
        // There are four arrangements, chosen by FTUE visibility and mission activity, and only
        // the last one uses all three quickfire events, pairing one of them with the Shop.
        if (ftue.Visible)
        {
            if (activeMission.Active)
            {
                layout.AddRow(TileLayout.Element.Event(multiplayer));
                layout.AddRow(TileLayout.Element.Event(ftue), TileLayout.Element.Shop());
                layout.AddRow(TileLayout.Element.Event(activeMission));
                layout.AddRow(TileLayout.Element.Event(quickfireList[0]), TileLayout.Element.Event(quickfireList[1]));
            }
            else
            {
                layout.AddRow(TileLayout.Element.Event(multiplayer));
                layout.AddRow(TileLayout.Element.Event(ftue), TileLayout.Element.Shop());
                layout.AddRow(TileLayout.Element.Event(quickfireList[0]), TileLayout.Element.Event(quickfireList[1]));
            }
        }
        else
        {
            if (activeMission.Active)
            {
                layout.AddRow(TileLayout.Element.Event(activeMission));
                layout.AddRow(TileLayout.Element.Event(multiplayer), TileLayout.Element.Shop());
                layout.AddRow(TileLayout.Element.Event(quickfireList[0]), TileLayout.Element.Event(quickfireList[1]));
                // When monthly fills the main slot but weekend is also active, weekend gets its
                // own full row at the end of this section.
                if (activeMission == monthly && weekend.Active)
                {
                    layout.AddRow(TileLayout.Element.Event(weekend));
                }
            }
            else
            {
                layout.AddRow(TileLayout.Element.Event(multiplayer));
                layout.AddRow(TileLayout.Element.Event(quickfireList[0]), TileLayout.Element.Shop());
                layout.AddRow(TileLayout.Element.Event(quickfireList[1]), TileLayout.Element.Event(quickfireList[2]));
            }
        }

        // An upcoming event is not active, so it was not placed in the mission rows above and is
        // listed here instead, weekend first.
        List<RaceEventInfo> upcomingList = new List<RaceEventInfo>();
        if (weekend.Upcoming)
        {
            upcomingList.Add(weekend);
        }
        if (monthly.Upcoming)
        {
            upcomingList.Add(monthly);
        }

        if (upcomingList.Count > 0)
        {
            layout.AddRow(TileLayout.Element.Divider("TEXT_EVENT_SCREEN_UPCOMING", EventDivider.Icon.Calendar));
            foreach (var item in upcomingList)
            {
                layout.AddRow(TileLayout.Element.Event(item));
            }
        }

        layout.AddRow(TileLayout.Element.Divider("TEXT_EVENT_SCREEN_COMMUNITY", EventDivider.Icon.Community));

        // Every LinkTileDefinition asset under this Resources path becomes an Auto-width link
        // tile, followed by one support tile, and AddElements then packs them into rows of two and
        // three.
        List<LinkTileDefinition> defList = Resources.LoadAll<LinkTileDefinition>("EventFeedTiles/LinkTileDefs").ToList();
        List<TileLayout.Element> elementList = defList.Map(TileLayout.Element.Link);
        elementList.Add(TileLayout.Element.Helpshift());
        layout.AddElements(elementList);

        // Debug events were filtered by visibility in the constructor but not grouped by tag, and
        // they are laid out last in input order.
        if (DebugEvents.Count > 0)
        {
            layout.AddRow(TileLayout.Element.Divider("-- D3BuG eV3Nt5!!!1!!'!! --", EventDivider.Icon.None));
            layout.AddElements(DebugEvents.Map(TileLayout.Element.Event));
        }

        return layout;
    }

    private RaceEventInfo TakeEvent(string tag)
    {
        List<RaceEventInfo> list = null;
        // A missing tag and an emptied list both return the default info, whose Valid is false.
        if (!EventsByTag.TryGetValue(tag, out list) || list.Count == 0)
        {
            return new RaceEventInfo();
        }

        RaceEventInfo info = list[0];
        list.RemoveAt(0);
        return info;
    }

    private void SortEventsByTag(List<RaceEvent> raceEvents, int timestamp)
    {
        EventsByTag = new Dictionary<string, List<RaceEventInfo>>();
        DebugEvents = new List<RaceEventInfo>();

        foreach (var raceEvent in raceEvents)
        {
            RaceEventInfo info = new RaceEventInfo(raceEvent, timestamp);
            // Hidden events, including any whose window has already ended, are dropped before
            // grouping.
            if (!info.Visible)
            {
                continue;
            }

            if (raceEvent.DebugEvent)
            {
                DebugEvents.Add(info);
                continue;
            }

            string tag = raceEvent.Tag ?? string.Empty;
            List<RaceEventInfo> list = null;
            if (!EventsByTag.TryGetValue(tag, out list))
            {
                List<RaceEventInfo> newList = new List<RaceEventInfo>();
                EventsByTag[tag] = newList;
                list = newList;
            }

            list.Add(info);
        }

        foreach (var pair in EventsByTag)
        {
            List<RaceEventInfo> eventList = pair.Value;
            // Ascending start time, so TakeEvent returns the earliest visible event for each tag.
            eventList.Sort((a, b) => a.Start - b.Start);

            List<string> lines = new List<string>() { StringExtensions.Args("{0}:", pair.Key) };

            foreach (var info in eventList)
            {
                DateTime s = info.Start.FromUnixTimestamp();
                DateTime e = info.End.FromUnixTimestamp();
                lines.AddFormat("  {0}: {1:u} → {2:u}", info.Event.EventName, s, e);
            }
        }
    }

    /// <summary>
    /// Formats the reason, logs it with the creator's timestamp in the sortable "u" format, and
    /// returns false.
    /// </summary>
    private bool Invalid(string format, params object[] args)
    {
        string reason = StringExtensions.Args(format, args);
        DateTime timestamp = Timestamp.FromUnixTimestamp();
        Debug.LogWarning(Topic.Clerical, "{0} at {1:u}\nWill use placeholder tile", reason, timestamp);
        return false;
    }
}
