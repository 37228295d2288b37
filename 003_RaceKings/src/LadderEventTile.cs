/*
 * An event tile that, after the base setup, shows the ladder prizes already won over the total
 * ladder prizes, both with thousands separators.
 */
using UnityEngine;
using UnityEngine.UI;

public class LadderEventTile : EventTile
{
	[SerializeField]
	private Text LadderPrize;
	[SerializeField]
	private GameObject DifficultyGroup;
	
	public DifficultyBar Difficulty;

	public override void Initialise(LadderRaceEvent ladderRaceEvent, bool showImage = true)
	{
		base.Initialise(ladderRaceEvent, showImage);
		LadderPrize.text = "¦" + ladderRaceEvent.GetSumOfLadderPrizesAlreadyWon().ToString("N0") + "/" + ladderRaceEvent.GetSumOfLadderPrizes().ToString("N0");
	}
}
