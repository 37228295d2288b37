/*
 * Fills one side's results column on the betting screen from the race outcome, with IsPlayerStats
 * choosing whether the text is written for the player's or the opponent's side. Winnings give the
 * whole pot, twice the current bet, to whichever side the outcome favours, and the time and corner
 * fields show the localized DNF text for false starts and other cases without a usable value.
 */
using UnityEngine;
using UnityEngine.UI;

public class BettingScreenStatsPanel : MonoBehaviour
{
    [SerializeField]
    private Text
        Winnings;

    [SerializeField]
    private Text
        RaceTime;

    [SerializeField]
    private Text
        CornerAverage;

    [SerializeField]
    private Text
        EdgeRating;

    [SerializeField]
    private bool
        IsPlayerStats;

    /// <summary>
    /// Waiting on the server counts as a loss and waiting on the opponent as a win here; with a bet
    /// of 500 the favoured side shows 1000 and the other 0. States not listed leave the text
    /// unchanged.
    /// </summary>
    public void SetWinnings(eRaceResultState raceResultState)
    {
        switch (raceResultState)
        {
            case eRaceResultState.WaitingForServerResponse:
            case eRaceResultState.Lost:
            case eRaceResultState.LostFalseStart:
            case eRaceResultState.RaceVoid:
                Winnings.text = IsPlayerStats
                    ? Currency.ScaleSoft(0, true)
                    : Currency.ScaleSoft(RaceInfo.CurrentBet * 2, true);
                break;
            case eRaceResultState.WaitingForOpponentResponse:
            case eRaceResultState.Won:
            case eRaceResultState.WonOpponentFalseStart:
                Winnings.text = IsPlayerStats
                    ? Currency.ScaleSoft(RaceInfo.CurrentBet * 2, true)
                    : Currency.ScaleSoft(0, true);
                break;
        }
    }

    public void SetRaceTime(float raceTime, eRaceResultState raceResultState)
    {
        // Cleared first so a void race, or any state not listed, shows nothing.
        RaceTime.text = string.Empty;

        switch (raceResultState)
        {
            case eRaceResultState.Won:
            case eRaceResultState.Lost:
                // A time of zero or less means no finish and shows DNF; otherwise three decimals,
                // so 12.3456 becomes 12.346.
                if (raceTime <= 0.0f)
                    RaceTime.text = Language.Get("TEXT_RESULTS_SCREEN_DNF").ToUpper();
                else
                    RaceTime.text = "§" + raceTime.ToString("F3");
                break;
            case eRaceResultState.WaitingForOpponentResponse:
                // While waiting on the opponent the player's time is shown without the zero check
                // and the opponent's side always reads DNF.
                RaceTime.text = IsPlayerStats
                    ? "§" + raceTime.ToString("F3")
                    : Language.Get("TEXT_RESULTS_SCREEN_DNF").ToUpper();
                break;
            case eRaceResultState.WaitingForServerResponse:
                if (raceTime <= 0.0f || !IsPlayerStats)
                    RaceTime.text = Language.Get("TEXT_RESULTS_SCREEN_DNF").ToUpper();
                else
                    RaceTime.text = "§" + raceTime.ToString("F3");
                break;
            case eRaceResultState.WonOpponentFalseStart:
            case eRaceResultState.LostFalseStart:
                RaceTime.text = Language.Get("TEXT_RESULTS_SCREEN_DNF").ToUpper();
                break;
            case eRaceResultState.RaceVoid:
                RaceTime.text = string.Empty;
                break;
        }
    }

    public void SetCornerAverage(float cornerAverage, eRaceResultState raceResultState)
    {
        switch (raceResultState)
        {
            case eRaceResultState.WonOpponentFalseStart:
            case eRaceResultState.LostFalseStart:
            case eRaceResultState.RaceVoid:
                CornerAverage.text = Language.Get("TEXT_RESULTS_SCREEN_DNF").ToUpper();
                break;
            // Every other state, including the waiting ones, shows the average to two decimals.
            default:
                CornerAverage.text = cornerAverage.ToString("F2");
                break;
        }
    }

    public void SetEdgeRating(float? edgeRating)
    {
        // A missing rating shows the session manager's placeholder text instead of a number.
        EdgeRating.text = edgeRating != null ? SessionManager.FormatSessionEdge(edgeRating.Value) : SessionManager.MysteryEdgeText();
    }
}
