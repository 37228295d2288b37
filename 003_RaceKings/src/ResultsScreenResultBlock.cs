/*
 * Fills a results header and outcome line. A regular event shows its localised track name, and a
 * ladder event shows its name with "progress/length". With neither, the header is empty. The
 * outcome text comes from localPlayerWon, then from NetworkManager.GetRaceResult.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResultsScreenResultBlock : ResultsScreenBlock
{
    [UnityEngine.Serialization.FormerlySerializedAs("TrackNameText")]
    [SerializeField]
    private Text HeaderText;

    [SerializeField]
    private Text ResultText;

    public void Init(bool localPlayerWon)
    {
        if (RaceEventManager.CurrentRaceEvent != null)
        {
            HeaderText.text = RaceEventManager.CurrentRaceEvent == null ? string.Empty : TrackNames.GetLocalisedTrackName(SessionManager.Instance.CurrentTrackData(RaceEventManager.CurrentRaceEvent).TrackName);
        }
        else if (RaceEventManager.CurrentLadderRaceEvent != null)
        {
            // Ladder progress defaults to 0 when the profile has no entry for this event name.
            string eventName = Language.Get(RaceEventManager.CurrentRaceEventBase.LocalisedTextTag);

            int eventProgress = 0;
            if(ProfileManager.PlayerProfile.LadderProgressData.ContainsKey(RaceEventManager.CurrentRaceEventBase.EventName))
            {
                eventProgress = ProfileManager.PlayerProfile.LadderProgressData[RaceEventManager.CurrentRaceEventBase.EventName];
            }

            if (!localPlayerWon)
            {
                // E.g. stored progress 2 on a five-race ladder, lost race: header reads "Name
                // (3/5)"; after a win it reads "Name (2/5)".
                eventProgress++; //+1 because we didnt win so they move up the ladder index that they were at
            }

            int ladderCount = RaceEventManager.CurrentLadderRaceEvent.Length;

            this.HeaderText.text = string.Format("{0} ({1}/{2})", eventName, eventProgress, ladderCount);
        }
        else
        {
            this.HeaderText.text = string.Empty;
        }

        // use the NetworkManager.GetRaceResult method as the source of truth
        eRaceResultState result = NetworkManager.GetRaceResult();

        if (localPlayerWon)
        {
            ResultText.text = Language.Get("TEXT_RESULTS_SCREEN_YOU_WON").ToUpper();
        }
        else if (result == eRaceResultState.FALSE_START)
        {
            // For a FALSE_START result that the player did not win, the connection-lost text is
            // shown, without upper-casing.
            ResultText.text = Language.Get("TEXT_BETTING_SCREEN_CONNECTION_LOST");
        }
        else
        {
            ResultText.text = Language.Get("TEXT_RESULTS_SCREEN_RIVAL_WINS").ToUpper();
        }
    }
}
