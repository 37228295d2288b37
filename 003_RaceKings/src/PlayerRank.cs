/*
 * Represents the player's place on a rank ladder as a rank and stage pair, with per-stage
 * objective and prize progress lists and a race counter. The comparison helpers order positions by
 * rank first, then by stage. The RaceKing helpers report a fully completed rank 9 stage 3 as rank
 * 10 stage 1.
 */
using System.Collections.Generic;
using UnityEngine.UI;

public class PlayerRankTracking
{
	public int Races;
}

/// <summary>
/// Holds the player's rank
/// The player rank is defined by the server and stored in the player profile.
/// </summary>
public class PlayerRank
{
	public int Rank;
	public int Stage;
	public List<int> ObjectivesAchieved;
	public List<bool> ObjectivesComplete;
	public List<bool> PrizesCollected;
	public PlayerRankTracking Tracking;

	public PlayerRank()
	{
		Rank = 1;
		Stage = 1;
		Tracking = new PlayerRankTracking();
	}

	public bool Equals(int rank, int stage)
	{
		return rank == Rank && stage == Stage;
	}

	public bool GreaterThan(int rank, int stage)
	{
		// Compares rank first and looks at stage only on a tie, so 3.1 is greater than 2.3.
		return (Rank > rank) || (Rank == rank && Stage > stage);
	}

	public bool LessThan(int rank, int stage)
	{
		return (Rank < rank) || (Rank == rank && Stage < stage);
	}

	public int RankToRaceKing()
	{
		if (AreWeRaceKing())
		{
			return 10;
		}
		return Rank;
	}

	public int StageToRaceKing()
	{
		if (AreWeRaceKing())
		{
			return 1;
		}
		return Stage;
	}

	private bool AreWeRaceKing()
	{
		// True only at rank 9 stage 3 with a non-empty prize list whose every entry is collected;
		// an empty or null list never counts.
		if (PrizesCollected != null && PrizesCollected.Count > 0)
		{
			if (Rank == 9 && Stage == 3)
			{
				bool collectedAllPrizes = true;
				for (int i = 0; i < PrizesCollected.Count; ++i)
				{
					bool prizeCollected = PrizesCollected[i];
					if (!prizeCollected)
					{
						collectedAllPrizes = false;
						break;
					}
				}
				if (collectedAllPrizes)
				{
					return true;
				}
			}
		}
		return false;
	}

	public override string ToString()
	{
		return $"{Rank}.{Stage} Races: {Tracking.Races} Prizes: {PrizesCollected.Join()}";
	}
}
