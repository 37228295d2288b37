/*
 * Shows one upper-cased message: Init picks the player's or the rival's false-start text, and
 * InitLosePlayerPaused shows the forfeit text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResultsScreenFalseStartBlock : ResultsScreenBlock
{
    [SerializeField]
    private Text FalseStartText;

    public void Init(bool localPlayerFalseStarted)
    {
        FalseStartText.text = localPlayerFalseStarted == false ? Language.Get("TEXT_RESULTS_SCREEN_RIVAL_FALSE_START").ToUpper() : Language.Get("TEXT_RESULTS_SCREEN_FALSE_START").ToUpper();
    }

    public void InitLosePlayerPaused()
    {
        FalseStartText.text = Language.Get("TEXT_RESULTS_SCREEN_FORFEIT_RACE").ToUpper();
    }
}
