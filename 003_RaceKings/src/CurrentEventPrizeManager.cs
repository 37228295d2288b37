using UnityEngine;
using GameSparks.Core;
using System.Collections.Generic;

/// <summary>
/// Prize manager keeps track of the current event prizes that have not
/// been awarded yet.
/// </summary>
public class CurrentEventPrizeManager : SimpleSingleton<CurrentEventPrizeManager> 
{
	public CurrentEventPrizeManager() {}

	#region Prizes

	public List<EventPrize> UnawardedPrizes = new List<EventPrize>();

	public void RemoveAwardedGoal(string eventName, PrizeBand prizeBand)
	{
		int before = UnawardedPrizes.Count;
		// This removes every prize matching both the event name and the band, not just the first.
		UnawardedPrizes.RemoveAll(
			eventPrize => { return eventPrize.EventName == eventName && PrizeBand.Equal(prizeBand, eventPrize.PrizeBand); } 
		);

		int after = UnawardedPrizes.Count;
		// Exactly one removal logs at debug; zero or several log as a warning.
		Severity sev = (before - 1 == after) ? Severity.Debug : Severity.Warning;
		Debug.Log(sev, Topic.EventSystem, "RemoveAwardedGoal: {0}->{1} goals", before, after);
	}

	/* 
	* Handles the server response for the EventService that lists the goals that
	* the player has won but not yet been awarded.
	*
	* [ 
	* 	{
	* 		"scaledAward" : { "cash" : 26000 },
	* 		"goalID" : "goal1",
	* 		"state" : "MaxedOut",
	* 		"bandingName" : "Lemon",
	* 		"bandingOrder" : "154",
	* 		"goalName" : "GoalLand!",
	* 		"goalImage" : "GoalLand-GoalLand!.png",
	* 		"availableAward" : { "timeTravelBank" : 4, "keys1" : 1, "cash" : 20000 },
	* 		"currentProgress" : 520000,
	* 		"currentLevel" : 31,
	* 		"completion" : {"isComplete" : false, "levelsToCompletion": 491}
	* 	},
	* 	{
	* 		"scaledAward" : { "timeTravelBank" : 29, "keys1" : 15 },
	* 		"goalID" : "goal1",
	* 		"state" : "MaxedOut",
	* 		"bandingName" : "Orange",
	* 		"bandingOrder" : "155",
	* 		"goalName" : "GoalLand!",
	* 		"goalImage" : "GoalLand-GoalLand!.png",
	* 		"availableAward" : { "timeTravelBank" : 31, "keys1" : 5 },
	* 		"currentProgress" : 520000,
	* 		"currentLevel" : 29,
	* 		"completion" : { "isComplete" : false, "levelsToCompletion": 493 }
	* 	}
	* ]
	*
	*	States:
	*		NotStarted ( no progress available in jackpot )
	*		Started ( some progress but not enough coins to get in jackpot )
	*		InProgress ( some progress and enough coins to get in jackpot )
	*		MaxedOut ( The player has enough points to win the prize )
	*/
	public void UpdateCurrentEventGoals(GSTypedResponse response)
	{
		// The out parameter reassigns the field, so anything holding the previous list no longer
		// sees updates.
		EventPrize.ExtractEventPrizes(response, "unawardedGoals", out UnawardedPrizes);

		int numPrizesAvailable = UnawardedPrizes.Count;

		// The WonGoal flag is set on the first non-empty result and is never cleared here.
		if ( numPrizesAvailable > 0 )
		{
			if(!ProfileManager.PlayerProfile.IsOnboardingFlagSet (eOnboardingFlag.WonGoal)) {
				ProfileManager.PlayerProfile.SetOnboardingFlag(eOnboardingFlag.WonGoal);
			}
		}
	}

	#endregion
}
