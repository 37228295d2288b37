/*
 * Shows a countdown or a time of day for an event window held as Unix-second Start and End values,
 * measured against ServerClock.ServerTime. SetStart and SetEnd store a bound and redraw at once,
 * and Unity also calls the private Update every frame while the component is enabled. Update
 * decides what to show. The Format overloads and FormatSingleTime turn times into text, comparing
 * days in local time, and AddPrefixAndSuffix wraps single times in optional localised text. Once
 * End is zero or less, the timer shows the over text and stops redrawing until SetEnd is called
 * again.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class TimerDisplay : MonoBehaviour
{
    [SerializeField]
	private Image Icon = null;

    public Text Timer = null;

    private int LastSeconds;
	/// <summary>
	/// When set, Prefix is treated as a Language key and replaced by its lookup before display;
	/// AutoTranslateSuffix does the same for Suffix.
	/// </summary>
	public bool AutoTranslatePrefix;
	public string Prefix = string.Empty;
	public bool SpaceAfterPrefix;
	public bool AutoTranslateSuffix;
	public string Suffix = string.Empty;
	public bool SpaceBeforeSuffix;
	/// <summary>
	/// Prepends the symbol character to every timer string built here except the over text.
	/// </summary>
	public bool ShowTimerSymbol = true;

    /// <summary>
    /// Set once End is found to be zero or less. While it is true, Update returns at once, and only
    /// SetEnd clears it.
    /// </summary>
    public bool Finished { get; private set; }
    public int Start { get; private set; }
    public int End { get; private set; }

	public void SetActive(bool state)
	{
		if(Icon!= null)
		{
			Icon.gameObject.SetActive(state);
		}

		if(Timer!=null)
		{
			Timer.gameObject.SetActive(state);
		}
	}

	public void SetColour(Color colour)
	{
		if(Icon!=null)
		{
			Icon.color = colour;
		}

		Timer.color = colour;
	}

    public void SetStart(DateTime start)
    {
        SetStart(start.ToUnixTimestamp());
    }

    /// <summary>
    /// The cast truncates toward zero, so any fractional second is dropped before storing.
    /// </summary>
    public void SetStart(double start)
    {
        SetStart((int)start);
    }

    public void SetStart(int start)
    {
        // Finished is left as it is, so after the timer has ended this call alone does not redraw;
        // SetEnd must follow.
        Start = start;

        Update();
    }

    public void SetEnd(DateTime end)
    {
        SetEnd(end.ToUnixTimestamp());
    }

    public void SetEnd(double end)
    {
        SetEnd((int)end);
    }

    public void SetEnd(int end)
    {
        End = end;
        // Clearing Finished lets Update run again after an earlier over state.
        Finished = false;

        Update();
    }

    private void Update()
    {
        if( Finished )
        {
            return;
        }

        // An End of zero or less means no event: the over text is shown once and Finished latches.
        if(End > 0)
        {
            DateTime start_time = Start.FromUnixTimestamp();
            DateTime end_time = End.FromUnixTimestamp();

            // Before the start, under an hour left gives a countdown to the start with prefix and
            // suffix. An hour or more gives the start-end range, which carries the symbol but no
            // prefix or suffix.
            if(start_time > ServerClock.ServerTime)
            {
                TimeSpan time_to_start = start_time - ServerClock.ServerTime;

				if(time_to_start.TotalHours < 1.0)
				{
					Timer.text = AddPrefixAndSuffix(Format(start_time));
				}
				else
				{
                	Timer.text = (ShowTimerSymbol ? "§" : string.Empty) + Format(start_time, end_time);
				}
            }
            else
            {
				// Once started, this shows the end time or a countdown to it. Format returns the
				// over text when the end has passed, but Finished stays false on this path, so
				// redrawing continues.
				Timer.text = AddPrefixAndSuffix(Format(end_time));
            }
        }
        else
        {
            Timer.text = Language.Get("TEXT_TIMER_OVER");
            Finished = true;
        }
    }

	private string AddPrefixAndSuffix(string s)
	{
		string prefix = Prefix;
		string suffix = Suffix;

		if(AutoTranslatePrefix)
		{
			prefix = Language.Get(prefix);
		}

		if(AutoTranslateSuffix)
		{
			suffix = Language.Get(suffix);
		}

		// The order is symbol, prefix, optional space, time text, optional space, suffix. For
		// example, Prefix "Ends in" with SpaceAfterPrefix set and no suffix gives the symbol +
		// "Ends in 00:12:35".
		return (ShowTimerSymbol ? "§" : string.Empty) + prefix + (SpaceAfterPrefix ? " " : string.Empty) + s + (SpaceBeforeSuffix ? " " : string.Empty) + suffix;
	}

    private string Format(DateTime time)
    {
        // Past times give the over text instead of a time.
        if (time < ServerClock.ServerTime)
        {
            return Language.Get("TEXT_TIMER_OVER");
        }

        DateTime local_end_time = time.ToLocalTime();
        // Compares local day-of-year numbers. A difference of six or less keeps the normal format,
        // and a larger one forces the weekday-and-date form; for example, today on day 100 and a
        // target on day 108 gives 8, so a date is shown.
        bool event_possible_this_week = (local_end_time.DayOfYear - ServerClock.ServerTime.ToLocalTime().DayOfYear) <= 6;
        string remaining_time_string;
        
        if (!event_possible_this_week)
        {
            remaining_time_string = FormatSingleTime(time, true);
        }
        else
        {
            remaining_time_string = FormatSingleTime(time);
        }

        return remaining_time_string;
    }

    private string Format(DateTime start_time, DateTime end_time)
    {
        string remaining_time_string;

        DateTime local_start_time = start_time.ToLocalTime();
        bool start_event_possible_this_week = (local_start_time.DayOfYear - ServerClock.ServerTime.ToLocalTime().DayOfYear) <= 6;

        DateTime local_end_time = end_time.ToLocalTime();
        bool end_event_possible_this_week = (local_end_time.DayOfYear - ServerClock.ServerTime.ToLocalTime().DayOfYear) <= 6;

        if (!start_event_possible_this_week)
        {
            //First time is more than 7 days away, so only its date is shown
            remaining_time_string = FormatSingleTime(start_time, true);
        }
        else
        {
            //First time is within 7 days, so show both times; the second as a date if it is more than 7 days away
            remaining_time_string = FormatSingleTime(start_time) + "-" + FormatSingleTime(end_time, !end_event_possible_this_week);
        }

        return remaining_time_string;
    }

    /// <summary>
    /// Picks one of three forms. Forced calls get a weekday plus a short date. Times on another
    /// local day, in the past, or with a nonzero hour component get a clock time, prefixed with the
    /// short weekday when on another day. Anything else gets a 00:mm:ss countdown.
    /// </summary>
    private string FormatSingleTime(DateTime timeUTC, bool forceAsDateFormat = false)
    {
        DateTime localTime = timeUTC.ToLocalTime();
        DateTime serverTimeLocal = ServerClock.ServerTime.ToLocalTime();

        TimeSpan timeUntilStart = localTime - serverTimeLocal;

        bool isOnSameDay = localTime.DayOfYear == serverTimeLocal.DayOfYear;

        if (!forceAsDateFormat)
        {
            // Hours is the hour component of the span, not the total, so on the same day any gap
            // of an hour or more takes the clock-time path; a past time does too.
            bool over24Hours = timeUntilStart.Hours > 0 || serverTimeLocal > localTime;

            if (!isOnSameDay || over24Hours)
            {
                string onDayString;

                // Whole hours are shortened in English with the AM/PM setting: 15:00 gives "3PM"
                // and 09:00 gives "9AM", while midnight and noon stay "00:00" and "12:00".
                if (localTime.Minute == 0 && Locale.Chosen.Language == "en" && Locale.TimeFormat == eTimeFormat.APM)
                {
                    if (localTime.Hour == 0)
                    {
                        onDayString = "00:00";
                    }
                    else if (localTime.Hour == 12)
                    {
                        onDayString = "12:00";
                    }
                    else
                    {
                        onDayString = string.Format("{0}{1}", localTime.Hour >= 13 ? localTime.Hour - 12 : localTime.Hour, localTime.Hour >= 12 ? "PM" : "AM");
                    }
                }
                else
                {
                    // All other cases use the zero-padded 24-hour form, e.g. 7:05 gives "07:05".
                    onDayString = string.Format("{0:D2}:{1:D2}", localTime.Hour, localTime.Minute);
                }

                if (!isOnSameDay)
                {
                    onDayString = DayOfWeekToString(localTime.DayOfWeek, true) + " " + onDayString;
                }
                return onDayString;
            }
            else
            {
                // The separator between minutes and seconds is a colon on odd seconds and a space
                // on even ones, so it blinks each second; e.g. 12 min 35 s gives "00:12:35" and 12
                // min 34 s gives "00:12 34".
                int secondsMod = timeUntilStart.Seconds % 2;
                return string.Format("00:{0:D2}{1}{2:D2}", timeUntilStart.Minutes, secondsMod == 1 ? ":" : " ", timeUntilStart.Seconds);
            }
        }
        else
        {
            return DayOfWeekToString(localTime.DayOfWeek, true) + " " + localTime.ToShortDateString();
        }
    }

    /// <summary>
    /// With whole days, 1 day 2 h 5 min gives "1" + the localised day suffix + " 02:05", and
    /// seconds are dropped. Otherwise 3 h 4 min 9 s gives "03:04:09".
    /// </summary>
    public static string SimpleFormat(TimeSpan time)
    {
        if(time.Days > 0)
        {
            return string.Format("{0}{1} {2:D2}:{3:D2}", time.Days, Language.Get("TEXT_DAYS_SUFFIX"), time.Hours, time.Minutes);
        }

        return string.Format("{0:D2}:{1:D2}:{2:D2}", time.Hours, time.Minutes, time.Seconds);
    }

    /// <summary>
    /// Maps a weekday to its text key, appends _SHORT for short names, then looks the key up; e.g.
    /// Friday with short names looks up TEXT_FRIDAY_SHORT.
    /// </summary>
    private string DayOfWeekToString(DayOfWeek dow, bool short_names)
    {
        string result = string.Empty;
        switch (dow)
        {
            case DayOfWeek.Monday: result = "TEXT_MONDAY"; break;
            case DayOfWeek.Tuesday: result = "TEXT_TUESDAY"; break;
            case DayOfWeek.Wednesday: result = "TEXT_WEDNESDAY"; break;
            case DayOfWeek.Thursday: result = "TEXT_THURSDAY"; break;
            case DayOfWeek.Friday: result = "TEXT_FRIDAY"; break;
            case DayOfWeek.Saturday: result = "TEXT_SATURDAY"; break;
            case DayOfWeek.Sunday: result = "TEXT_SUNDAY"; break;
        }

        if (short_names)
        {
            result += "_SHORT";
        }

        return Language.Get(result);
    }
}
