/*
 * Describes one race of a ladder and the ladder holding them. Ladder.Validate checks each race and
 * passes its position, so unnamed opponents get a numbered default name.
 */
using System.Collections.Generic;
using Fabric;

[DebuggableClass(DebugPanelFlags.StaticOnly)]
public class LadderRace
{
	public string OpponentName;
	public int AvatarID;
	public string TrackName;
	public int NumLaps;
	public int PrizeGold;
	public string CarVariant;
	public float AITargetTime;
	public eDifficulty ForcedDifficulty;
	
	// Upgrades
	public CarUpgradeStatus CarUpgradeStatus = new CarUpgradeStatus();

	public bool Validate(int index)
	{
		if (string.IsNullOrEmpty(OpponentName))
		{
			// index is zero-based, so the first race becomes opponent 1.
			OpponentName = Language.Format("TEXT_LADDER_OPPONENT_NAME", index + 1);
		}
		
		if (CarUpgradeStatus == null)
		{
			Debug.LogError(Topic.Default, "LadderRace has null upgrades, setting to default");
			CarUpgradeStatus = new CarUpgradeStatus();
			// A missing upgrade status is replaced with a default but still reported as invalid.
			return false;
		}
		
		return CarUpgradeStatus.Validate();
	}
}

public class Ladder
{
	public string Id;
	public List<LadderRace> LadderRaces = new List<LadderRace>();
	
	public bool Validate()
	{
		bool allValid = true;
		
		int count = LadderRaces.Count;
		// Keeps going after a failure so every race gets its defaults filled in.
		for (int ladderIndex = 0; ladderIndex < count; ++ladderIndex)
		{
			if (!LadderRaces[ladderIndex].Validate(ladderIndex))
			{
				allValid = false;
			}
		}		

		return allValid;
	}
}
