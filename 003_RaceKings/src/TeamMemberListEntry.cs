/*
 * One row of a team member list. Pressing it passes BasicMember and the row itself to TapCallback.
 * Update rewrites the last-contribution text as a relative, localised time, at most once every 30
 * seconds. The text is blank when no Member is set.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class TeamMemberListEntry : MonoBehaviour
{
    /// <summary>
    /// LastUpdate starts at DateTime.MinValue, so the first Update fills in the text at once.
    /// </summary>
    private const int UpdateInterval = 30; //seconds

    public Canvas Canvas;
    public Image Background, Avatar;
    public Text Name;
    public Text AdminTag;
    public Image RankBadge;
    public Text LastContribution;
    public Text TeamPoints;
    public Image SelectionHighlight;
    public Button Button;

    public Sprite TopBanner;
    public Sprite LightBanner, DarkBanner;

    public Vector2 AdminEntryBGOffsetMax;
    public Vector2 AdminEntryBGOffsetMin;

    //Action passed into this entry when it's created. Called when we select this entry.
    public Action<TeamMemberBasics, TeamMemberListEntry> TapCallback;

    public TeamMemberLeaderboardEntry Member;

    public TeamMemberBasics BasicMember;
    private DateTime LastUpdate;

    public void UI_Selected()
    {
        // TapCallback must be assigned before the row is pressed, since it is invoked without a
        // null check.
        TapCallback(BasicMember, this);
    }

    public void Update()
    {
        DateTime now = DateTime.UtcNow;

        if ((now - LastUpdate).TotalSeconds >= UpdateInterval)
        {
            if (Member != null)
            {
                LastContribution.text = FormatTime(Member.LastPostTime, now);
            }
            else
            {
                //The Team Leader doesn't have a LastContributionTime, so clear their text.
                LastContribution.text = string.Empty;
            }
            LastUpdate = now;
        }
    }

    /// <summary>
    /// Checks the thresholds from the largest down. DateTime.MinValue means "never". Examples: 20
    /// days gives weeks "3" (20/7 = 2.86, shown with F0). 1.6 hours gives "1" plus "½". Exactly 1
    /// hour uses the singular key. 90 seconds is "just now".
    /// </summary>
    private string FormatTime(DateTime time, DateTime now)
    {
        if (time == DateTime.MinValue)
        {
            return Language.Get("TEXT_NEVER");
        }

        TimeSpan duration = now - time;

        double totalDays = duration.TotalDays;

        if (totalDays > 365)
        {
            return Language.Get("TEXT_MORE_THAN_A_YEAR");
        }

        if (totalDays >= 14)
        {
            return Language.Format("TEXT_TIMESPAN_WEEKS", (totalDays / 7).ToString("F0"));
        }

        if (totalDays >= 2)
        {
            return Language.Format("TEXT_TIMESPAN_DAYS", totalDays.ToString("F0"));
        }

        double totalHours = duration.TotalHours;

        if (totalHours >= 10)
        {
            return Language.Format("TEXT_TIMESPAN_HOURS", totalHours.ToString("F0"));
        }

        if (totalHours >= 1)
        {
            int hours = duration.Hours;
            string fraction = GetFraction(totalHours - duration.Hours);
            // Only a whole single hour with no quarter remainder uses the singular form; 1¼ hours
            // still uses the plural key.
            if (hours == 1 && fraction == string.Empty)
            {
                return Language.Format("TEXT_TIMESPAN_HOUR", hours);
            }
            return Language.Format("TEXT_TIMESPAN_HOURS", hours.ToString() + fraction);
        }

        double totalMinutes = duration.TotalMinutes;
        if (totalMinutes >= 2)
        {
            return Language.Format("TEXT_TIMESPAN_MINUTES", totalMinutes.ToString("F0"));
        }

        return Language.Get("TEXT_JUST_NOW");
    }

    /// <summary>
    /// Rounds the fractional hour down to the nearest quarter: 0.8 gives ¾, 0.3 gives ¼, and
    /// anything under 0.25 gives an empty string.
    /// </summary>
    private string GetFraction(double value)
    {
        if (value >= 0.75)
        {
            return "¾";
        }
        if (value >= 0.5)
        {
            return "½";
        }
        if (value >= 0.25)
        {
            return "¼";
        }

        return string.Empty;
    }
}
