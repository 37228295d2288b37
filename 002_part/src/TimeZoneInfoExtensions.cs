/*
 * Converts between UTC and a zone's local wall-clock time, and picks zone names, by reading the
 * zone's adjustment rules directly. Each conversion finds the rule covering a date with GetRule,
 * asks CheckRule whether daylight time applies by stepping through that rule's transitions, and
 * applies BaseUtcOffset plus DaylightDelta when it does. Local values are DateTimeKind.Unspecified
 * and UTC values DateTimeKind.Utc; a nullable daylight flag settles times that occur twice or
 * never, and when it is null such times raise AmbiguousTime or InvalidTime.
 */
using System;
using System.Diagnostics.CodeAnalysis;

[HasUnitTests]
public static class TimeZoneInfoExtensions
{
    /// <summary>
    /// The timestamp is converted to UTC first; ToZoned throws unless that result has Utc kind.
    /// </summary>
    public static DateTime FromUnixTimestamp(this TimeZoneInfo zone, int timestamp, out bool daylight)
    {
        DateTime utc = DateTimeExtensions.FromUnixTimestamp(timestamp);
        return zone.ToZoned(utc, out daylight);
    }

    /// <summary>
    /// Expects a local date; e.g. daylight in a zone with base +9:30 and a one-hour delta gives
    /// +10:30.
    /// </summary>
    public static TimeSpan GetUtcOffset(this TimeZoneInfo zone, DateTime zonedDateTime, bool? isDaylight)
    {
        Debug.AssertEqual(zonedDateTime.Kind, DateTimeKind.Unspecified, "value");
        var rule = zone.GetRule(zonedDateTime);
        var daylight = rule != null && zone.CheckRule(rule, zonedDateTime, isDaylight);
        return daylight ? zone.BaseUtcOffset + rule.DaylightDelta : zone.BaseUtcOffset;
    }
    
    /// <summary>
    /// UTC input is converted first so its daylight state is known; local input gets a null flag,
    /// so skipped or repeated times throw; Local kind is rejected.
    /// </summary>
    public static string GetName(this TimeZoneInfo zone, DateTime dateTime)
    {
        switch (dateTime.Kind)
        {
            case DateTimeKind.Utc:
                bool daylight;
                var zoned = zone.ToZoned(dateTime, out daylight);
                return zone.GetName(zoned, daylight);
            case DateTimeKind.Unspecified:
                return zone.GetName(dateTime, default(bool?));
            default:
                throw Debug.ArgumentException("dateTime", "Has a kind of {0}, which doesn't make sense", dateTime.Kind);
        }
    }
    
    public static string GetName(this TimeZoneInfo zone, DateTime zonedDateTime, bool? isDaylight)
    {
        var rule = zone.GetRule(zonedDateTime);
        var daylight = rule != null && zone.CheckRule(rule, zonedDateTime, isDaylight);
        // TimeZoneAbbreviations is tried first; when it returns null the zone's full daylight or
        // standard name is used.
        return TimeZoneAbbreviations.Get(zone, zonedDateTime, daylight) ?? (daylight ? zone.DaylightName : zone.StandardName);
    }

    /// <summary>
    /// Rule lookup runs on base-offset local time with the flag false, so CheckRule cannot throw;
    /// e.g. the tests expect London 2017-03-26 01:00 UTC to give 01:00 standard, fall in daylight
    /// and become 02:00.
    /// </summary>
    public static DateTime ToZoned(this TimeZoneInfo zone, DateTime utcDateTime, out bool daylight)
    {
        if (utcDateTime.Kind != DateTimeKind.Utc)
            throw Debug.Exception("Original DateTime has Kind {0}, not UTC", utcDateTime.Kind);

        var zoned = new DateTime(utcDateTime.Ticks + zone.BaseUtcOffset.Ticks, DateTimeKind.Unspecified);

        var rule = zone.GetRule(zoned);
        if (rule != null)
        {
            var isDaylight = zone.CheckRule(rule, zoned, false);
            if (isDaylight)
            {
                daylight = true;
                return zoned.AddTicks(rule.DaylightDelta.Ticks);
            }
        }

        daylight = false;
        return zoned;
    }
    
    /// <summary>
    /// A null flag lets CheckRule infer daylight and throw for skipped or repeated times; e.g. the
    /// tests expect Kolkata 17:30 with base +5:30 to give 12:00 UTC.
    /// </summary>
    public static DateTime ToUtc(this TimeZoneInfo zone, DateTime zonedDateTime, bool? isDaylight)
    {
        if (zonedDateTime.Kind != DateTimeKind.Unspecified)
            throw Debug.Exception("Original DateTime has Kind {0}, not Unspecified", zonedDateTime.Kind);
        
        var rule = zone.GetRule(zonedDateTime);
        var utcOffsetTicks = zone.BaseUtcOffset.Ticks;
        if (rule != null && zone.CheckRule(rule, zonedDateTime, isDaylight))
            utcOffsetTicks += rule.DaylightDelta.Ticks;

        return new DateTime(zonedDateTime.Ticks - utcOffsetTicks, DateTimeKind.Utc);
    }

    /// <summary>
    /// Halving-step search that relies on the rules being in date order: it starts at index (power
    /// of two &gt;&gt; 1) - 1, treats an index past the end as too late, moves down when a rule
    /// starts after the date and up when it ends before the date's day, and returns null once a
    /// zero step also misses.
    /// </summary>
    private static TimeZoneInfo.AdjustmentRule GetRule(this TimeZoneInfo zone, DateTime dateTime)
    {
        var rules = zone.GetAdjustmentRules();
        var count = rules.Length;
        var index = (Int32Extensions.NextPowerOfTwo(count + 1) >> 1) - 1;
        var next = (index + 1) >> 1;

        while (true)
        {
            if (index < 0 || index >= count)
            {
                index -= next;
            }
            else
            {
                var current = rules[index];
                if (current.DateStart > dateTime)
                    index -= next;
                else if (current.DateEnd < dateTime.Date)
                    index += next;
                else
                    return current;
            }
            if (next == 0)
                return null;
            next = next >> 1;
        }
    }
    
    /// <summary>
    /// From DateStart, outside daylight, alternates start and end transitions, toggling daylight at
    /// each one passed, until one lies after dateTime or the rule ends; the state before that
    /// transition is returned.
    /// </summary>
    private static bool CheckRule(this TimeZoneInfo zone, TimeZoneInfo.AdjustmentRule rule, DateTime dateTime, bool? isDaylight)
    {
        Debug.AssertEqual(dateTime.Kind, DateTimeKind.Unspecified, "value");

        var current = rule.DateStart;
        var daylight = false;
        while (current < rule.DateEnd)
        {
            var transition = daylight ? rule.DaylightTransitionEnd : rule.DaylightTransitionStart;
            current = NextChange(current, transition);
            
            // With a known flag, a start transition is pushed later by DaylightDelta for daylight
            // times and an end transition pulled earlier for standard times, and the shifted value
            // seeds the next NextChange call.
            if (isDaylight.HasValue)
            {
                if (isDaylight.Value)
                {
                    if (!daylight)
                        current += rule.DaylightDelta;
                }
                else
                {
                    if (daylight)
                        current -= rule.DaylightDelta;
                }
            }
            else if (current > dateTime)
            {
                // Times up to DaylightDelta before an unshifted end transition repeat when the
                // clocks go back.
                if (daylight && current - dateTime <= rule.DaylightDelta)
                    throw new AmbiguousTime("dateTime", "{0} is ambiguous in zone {1} - in crossover when daylight time ends", dateTime.ToString("yyyy-MM-dd HH:mm:ss"), zone.DisplayName.Quote());
            }
            else
            {
                // Times less than DaylightDelta after a start transition are skipped by the
                // clocks; e.g. with a 01:00 start and a one-hour delta, 01:30 is 30 minutes into
                // the gap and throws InvalidTime.
                if (!daylight && dateTime - current < rule.DaylightDelta)
                    throw new InvalidTime("dateTime", "{0} is invalid in zone {1} - in gap when daylight time starts", dateTime.ToString("yyyy-MM-dd HH:mm:ss"), zone.DisplayName.Quote());
            }

            if (current > dateTime)
                break;
            daylight = !daylight;
        }
        return daylight;
    }

    /// <summary>
    /// Only fixed-date transitions are handled: the moment is built in current's year and moved to
    /// the next year if it already lies before current; floating rules throw.
    /// </summary>
    private static DateTime NextChange(DateTime current, TimeZoneInfo.TransitionTime transition)
    {
        if (transition.IsFixedDateRule)
        {
            var next = new DateTime(current.Year, transition.Month, transition.Day);
            next = next.AddTicks(transition.TimeOfDay.Ticks);
            return next < current ? next.AddYears(1) : next;
        }

        throw Debug.NotImplementedException("!transition.IsFixedDateRule");
    }

    /// <summary>
    /// Each good case checks UTC → local with its name and daylight flag, then local → UTC with
    /// that flag; each bad case checks that ToUtc with a null flag throws the given exception.
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantAssignment")]
    private static void RunUnitTests()
    {
        TestGood("Europe/London", "pre-daylight", new DateTime(2017, 3, 26, 0, 59, 59, DateTimeKind.Utc), new DateTime(2017, 3, 26, 0, 59, 59), "GMT", false);
        TestGood("Europe/London", "post-daylight", new DateTime(2017, 3, 26, 1, 00, 00, DateTimeKind.Utc), new DateTime(2017, 3, 26, 2, 00, 00), "BST", true);
        TestBad<InvalidTime>("Europe/London", "invalid", new DateTime(2017, 3, 26, 1, 30, 00));
        TestGood("Europe/London", "pre-standard", new DateTime(2017, 10, 29, 0, 59, 59, DateTimeKind.Utc), new DateTime(2017, 10, 29, 1, 59, 59), "BST", true);
        TestGood("Europe/London", "post-standard", new DateTime(2017, 10, 29, 1, 00, 00, DateTimeKind.Utc), new DateTime(2017, 10, 29, 1, 00, 00), "GMT", false);
        TestBad<AmbiguousTime>("Europe/London", "ambiguous", new DateTime(2017, 10, 29, 1, 30, 00));

        TestGood("Asia/Kolkata", "standard", new DateTime(2017, 6, 6, 12, 0, 0, DateTimeKind.Utc), new DateTime(2017, 6, 6, 17, 30, 0), "IST", false);
        
        // South Australia's offset is UTC+9.30, which makes these extra interesting. 
        TestGood("Australia/Adelaide", "pre-daylight", new DateTime(2017, 9, 30, 16, 29, 59, DateTimeKind.Utc), new DateTime(2017, 10, 1, 1, 59, 59), "ACST", false);
        TestGood("Australia/Adelaide", "post-daylight", new DateTime(2017, 9, 30, 16, 30, 0, DateTimeKind.Utc), new DateTime(2017, 10, 1, 3, 0, 0), "ACDT", true);
        TestBad<InvalidTime>("Australia/Adelaide", "invalid", new DateTime(2017, 10, 1, 2, 30, 0));
        TestGood("Australia/Adelaide", "pre-standard", new DateTime(2018, 3, 31, 16, 29, 59, DateTimeKind.Utc), new DateTime(2018, 4, 1, 2, 59, 59), "ACDT", true);
        TestGood("Australia/Adelaide", "post-standard", new DateTime(2018, 3, 31, 16, 30, 0, DateTimeKind.Utc), new DateTime(2018, 4, 1, 2, 0, 0), "ACST", false);
        TestBad<AmbiguousTime>("Australia/Adelaide", "ambiguous", new DateTime(2018, 4, 1, 2, 30, 0));
    }

    private static void TestGood(string zoneId, string testName, DateTime utc, DateTime zoned, string name, bool daylight)
    {
        var zone = TimeZoneInfo.FindSystemTimeZoneById(zoneId);

        using (var test1 = new UnitTest<ZonedDateTime>(new ZonedDateTime(zoned, name, daylight), zoneId, testName, "UTC → {0}".Args(name)))
        {
            bool daylight2;
            var zoned2 = zone.ToZoned(utc, out daylight2);
            var name2 = zone.GetName(zoned2, daylight2);

            Debug.AssertEqual(zoned2.Kind, DateTimeKind.Unspecified, "value");
            test1.SetResult(new ZonedDateTime(zoned2, name2, daylight2));
        }

        using (var test2 = new UnitTest<DateTime>(utc, zoneId, testName, "{0} → UTC".Args(name)))
        {
            var utc2 = zone.ToUtc(zoned, daylight);

            Debug.AssertEqual(utc2.Kind, DateTimeKind.Utc, "value");
            test2.SetResult(utc2);
        }
    }

    private static void TestBad<TException>(string zoneId, string testName, DateTime zonedDateTime) where TException : Exception
    {
        var zone = TimeZoneInfo.FindSystemTimeZoneById(zoneId);
        // The null flag is what lets ToUtc raise AmbiguousTime or InvalidTime.
        UnitTest.Exception<TException>(() => zone.ToUtc(zonedDateTime, default(bool?)), zoneId, testName);
    }

    /// <summary>
    /// Raised for a local time in the repeated hour as daylight ends; format and args build the
    /// message and parameter becomes ParamName.
    /// </summary>
    public class AmbiguousTime : ArgumentException
    {
        public AmbiguousTime(string parameter, string format, params object[] args) : base(StringExtensions.Args(format, args), parameter) {}
    }

    /// <summary>
    /// Raised for a local time in the gap skipped as daylight time starts.
    /// </summary>
    public class InvalidTime : ArgumentException
    {
        public InvalidTime(string parameter, string format, params object[] args) : base(StringExtensions.Args(format, args), parameter) {}
    }

    /// <summary>
    /// Expected or actual result of a UTC → local conversion, with ToString giving a readable form
    /// for test output.
    /// </summary>
    private struct ZonedDateTime
    {
        public DateTime DateTime;
        public string ZoneName;
        public bool Daylight;
        
        public ZonedDateTime(DateTime dateTime, string zoneName, bool daylight)
        {
            DateTime = dateTime;
            ZoneName = zoneName;
            Daylight = daylight;
        }

        public override string ToString()
        {
            return "{0} {1} ({2})".Args(
                DateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                ZoneName,
                Daylight ? "daylight" : "standard");
        }
    }
}
