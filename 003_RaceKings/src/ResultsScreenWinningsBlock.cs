/*
 * RaceBonusThreshold pairs a race time with bonus cash; its parameterless constructor lets it be
 * serialized. The winnings block shows "0" with a currency glyph chosen by premium, then counts up
 * to the stored amount when Run is called.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

[System.Serializable]
public class RaceBonusThreshold
{
    public double Time;
    public int BonusCash;

    public RaceBonusThreshold()
    {
    }

    public RaceBonusThreshold(double time, int bonus)
    {
        Time = time;
        BonusCash = bonus;
    }
}

public class ResultsScreenWinningsBlock : ResultsScreenBlock
{
    [SerializeField]
    private Text RaceWinningsText;

    [SerializeField]
    private Text CurrencyIcon;

    private int RaceWinnings;

    public void Init(int raceWinnings, bool premium)
    {
        RaceWinnings = raceWinnings;
        RaceWinningsText.text = "0";

        CurrencyIcon.text = premium == false ? "¤" : "<color=#F4D92D>¦</color>";
    }

    public override IEnumerator Run()
    {
        // Counts up over 0.5 seconds, then the block holds the sequence for 2.5 seconds in total.
        RaceWinningsText.BeginAccumulationAnimation(string.Empty, 0, RaceWinnings, 0.5f, true);
        yield return new WaitForSeconds(2.5f);
    }
}
