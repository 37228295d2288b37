/*
 * A ladder race event whose progress comes from the player profile. RacesComplete, looked up by
 * event name, indexes the ladder's race list to find the next race and to sum the prizes won so
 * far.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;
using GameSparks.Core;

public class LadderRaceEvent : RaceEventBase
{
	public string LadderId;
	public Ladder Ladder;

	/// <summary>
	/// Number of challenges in the ladder
	/// </summary>
	public int Length
	{
		// A null ladder or race list counts as zero races.
		get { return Ladder == null || Ladder.LadderRaces == null ? 0 : Ladder.LadderRaces.Count; }
	}

	/// <summary>
	/// Gets the vehicle class restriction value for the ladder
	/// </summary>
	/// <returns>class name</returns>
	public string GetRestrictionClass()
	{
		if (Restrictions == null || Restrictions.Count == 0)
		{
			return null;
		}
		
		return Restrictions[0].Condition1;
	}
	
	public int RacesComplete
	{
		get
		{
			Dictionary<string, int> eventProgress = ProfileManager.PlayerProfile.LadderProgressData;
			if (eventProgress == null)
			{
				return 0;
			}
			
			int raceCount = 0;
			// A missing entry leaves raceCount at 0, since TryGetValue sets the out value to its
			// default.
			eventProgress.TryGetValue(EventName, out raceCount);
			return raceCount;
		}
	}
	
	public LadderRace GetNextLadderRace()
	{
		if (Ladder == null || Ladder.LadderRaces == null || Ladder.LadderRaces.Count <= 0)
			return null;
		
		int	dayProgress	= RacesComplete;
		// Once progress reaches the race count the ladder is done; for example, 5 of 5 complete
		// returns null.
		if(dayProgress >= Ladder.LadderRaces.Count)
			return null;
		return Ladder.LadderRaces[dayProgress];
	}

	public LadderRace GetNextOrFinalLadderRace()
	{
		if (Ladder == null || Ladder.LadderRaces == null || Ladder.LadderRaces.Count <= 0)
			return null;

		int	dayProgress	= RacesComplete;
		// Clamps to the last race so a finished ladder still shows its final race; 7 complete of 5
		// gives index 4.
		dayProgress 			= Math.Min(dayProgress, Ladder.LadderRaces.Count - 1);
		return Ladder.LadderRaces[dayProgress];
	}
	
	public int GetSumOfLadderPrizes()
	{
		int sum = 0;
		foreach (LadderRace ladderRace in Ladder.LadderRaces)
		{
			sum += ladderRace.PrizeGold;
		}
		return sum;
	}

	public int GetSumOfLadderPrizesAlreadyWon()
	{
		int sum = 0;
		// Adds the PrizeGold of the first RacesComplete races, reading progress on every
		// iteration; 2 complete with prizes 100, 200, 300 gives 300.
		for (int i = 0; i < RacesComplete; i++)
		{
			sum += Ladder.LadderRaces[i].PrizeGold;
		}
		return sum;
	}
}
