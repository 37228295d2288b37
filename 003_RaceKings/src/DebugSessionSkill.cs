/*
 * Draws a debug editor for one float skill member of SessionManager: a value label plus buttons
 * that set it to 1 or add powers of ten. Each change is sent to the server along with the current
 * track, or the track and car class, depending on what the member's name requires. The member
 * itself is written by reflection only when that server call completes. Until then Data keeps the
 * requested value so the label can show it.
 */
using UnityEngine;

public class DebugSessionSkill : DebugMember<SessionManager, DebugSessionSkill.Data, float>
{
    const int DecimalPlaces = 8;

    static GUIStyle Unsynchronised;

    bool NeedsTrack;
    bool NeedsClass;

    /// <summary>
    /// Names starting with TrackSkill need a track, names starting with TrackAndClassSkill need
    /// both a track and a class, and any other name needs neither.
    /// </summary>
    public DebugSessionSkill(System.Reflection.MemberInfo member) : base(member)
    {
        string name = Member.Name;
        if (name.StartsWith(nameof(SessionManager.TrackSkill)))
        {
            NeedsTrack = true;
        }
        else if (name.StartsWith(nameof(SessionManager.TrackAndClassSkill)))
        {
            NeedsTrack = true;
            NeedsClass = true;
        }
    }

    /// <summary>
    /// The target starts at the member's current value, with no requests pending.
    /// </summary>
    protected override Data MakeData(SessionManager instance, float value)
    {
        return new Data
        {
            TargetValue = value
        };
    }

    protected override bool Edit(SessionManager instance, Data data, ref float value)
    {
        GuiInit();

        string carClass = null;
        string track = null;

        // Without a race event, track and class both stay null, which disables the buttons for
        // track-bound skills; with an event but no active car, the class falls back to "C".
        var event_ = RaceEventManager.CurrentRaceEvent;
        if (event_ != null)
        {
            var car = ProfileManager.PlayerProfile.GetActiveCar();
            carClass = car != null ? CarPerformanceParams.VisibleClass(car.CarInstance) : "C";
            track = SimpleSingleton<SessionManager>.Instance.CurrentTrackData(event_).TrackName;
        }

        using (new GuiVertical())
        {
            bool enableButtons = true;

            if (NeedsTrack)
            {
                using (new GuiHorizontal(GuiAlign.Centre))
                {
                    // A skill that needs both a track and a class checks only the class here.
                    if (NeedsClass)
                    {
                        if (string.IsNullOrEmpty(carClass))
                        {
                            GUILayout.Label("No current car!");
                            enableButtons = false;
                        }
                        else
                        {
                            GUILayout.Label("Current car class is {0}".Args(carClass.Quote()));
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(track))
                        {
                            GUILayout.Label("No current track!");
                            enableButtons = false;
                        }
                        else
                        {
                            GUILayout.Label("Current track is {0}".Args(track.Quote()));
                        }
                    }
                }
            }

            using (new GuiHorizontal(enableButtons))
            {
                // A track or class that the member does not need is passed as null.
                DrawButtons(instance, data, value, !NeedsTrack ? null : track,  !NeedsClass ? null : carClass);
            }
        }

        return false; // we don't display the value, because I was doing something else with labels
    }

    void DrawButtons(SessionManager instance, Data data, float value, string track, string carClass)
    {
        // Optimistic update
        float skill = data.PendingRequests <= 0 ? value : data.TargetValue;

        // Display the value, colored if it's different from what we're actually using
        var style = value != skill ? Unsynchronised : GUI.skin.label;
        GUILayout.Label(Format(skill), style);

        var newValue = skill;

        // Runs for i = 0 down to -8, drawing "= 1" and then "+ 10⁻¹" through "+ 10⁻⁸"; for
        // example, a skill of 1.5 becomes 1.6 when "+ 10⁻¹" is clicked.
        for (int i = 0; i >= -DecimalPlaces; i--)
        {
            // Draw buttons to increment other current skill level)
            newValue = DrawButton(i, newValue);
        }

        // Clamp so we don't go too high or low
        newValue = Mathf.Clamp(newValue, 1, SkillConfig.WorstSkill);

        // No change, no update
        if (newValue == skill)
        {
            return;
        }

        // OK, something to do
        data.TargetValue = newValue;
        data.PendingRequests++;

        // The callback captures this request's newValue, so each completion writes its own value
        // and lowers the count; once the count reaches zero, the label reverts to the member's
        // value.
        MongzsAwesomeServerHacks.SetPlayerSkill(track, carClass, newValue, () =>
        {
            data.PendingRequests--;
            Member.SetValue(instance, newValue);
        });
    }

    /// <summary>
    /// Example: 2 becomes "2.", then is padded to ten characters as "2.00000000"; 1.25 becomes
    /// "1.25000000"; strings already ten characters or longer are not padded.
    /// </summary>
    string Format(float value)
    {
        // We need to retain all the significant places
        var text = value.ToString("R");

        // We can't parse the string if there's no decimal point
        if (text.IndexOf('.') < 0)
        {
            text += '.';
        }

        // Pad with trailing zeros so all skills line up nicely
        text += new string ('0', Mathf.Max(0, 10 - text.Length));

        return text;
    }

    float DrawButton(int power, float value)
    {
        if (power == 0)
        {
            // Set us to 100% skilled
            return GUILayout.Button("= 1") ? 1 : value;
        }

        if (GUILayout.Button("+ 10{0}".Args(Superscript(power))))
        {
            // One-step skilling
            return value + Mathf.Pow(10, power);
        }

        return value;
    }

    /// <summary>
    /// Digits are inserted right to left just after any sign, so 12 gives "¹²", -3 gives "⁻³" and 0
    /// gives "⁰".
    /// </summary>
    string Superscript(int number)
    {
        var list = new System.Collections.Generic.List<char>();
        int start = 0;

        if (number < 0)
        {
            list.Add('⁻');
            start = 1;
            number = -number;
        }

        do
        {
            list.Insert(start, "⁰¹²³⁴⁵⁶⁷⁸⁹"[number % 10]);
            number /= 10;
        }
        while (number > 0);

        return new string(list.ToArray());
    }

    /// <summary>
    /// Builds the shared magenta style on first use and reuses it afterwards.
    /// </summary>
    static void GuiInit()
    {
        if (Unsynchronised != null)
        {
            return;
        }

        Unsynchronised = GUI.skin.label.Colourise(Color.magenta);
    }

    /// <summary>
    /// TargetValue is the last value requested; PendingRequests counts server calls that have not
    /// yet completed.
    /// </summary>
    public class Data
    {
        public float TargetValue;
        public int PendingRequests;
    }
}
