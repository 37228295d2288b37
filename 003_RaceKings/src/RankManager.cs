/*
 * Tracks the player's rank and stage progress against rank metadata sent by the server, all held
 * in static state. SetRankMetadata merges per-rank-and-stage records into RankMetaData. SetRank
 * replaces ProfileManager.PlayerProfile.Rank with the server's copy, whether it comes from login
 * responses, rank-up responses or pushed script messages tagged "RankData". Lookups find the
 * current or next record by matching both Rank and Stage, so objective queries return null until
 * metadata has loaded. RankUp sends a server event and, on success, applies the new rank,
 * balances, metadata and analytics before calling back. A debug panel edits rank, stage and
 * objective progress through server calls.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Api.Messages;

[HasUnitTests]
[DebuggableClass(DebugPanelFlags.StaticOnly)]
public static class RankManager
{
	// ------------------------------
	// Constants
	// ------------------------------
	
	public const int NumRanks = 9;
	/// <summary>
	/// Stages per rank; stage numbers run from 1 to this value, and the debug panel's stage control
	/// uses it as its upper bound.
	/// </summary>
	public const int NumStages = 3;
	/// <summary>
	/// Objective slots per stage that the analytics pass in SetRank and the debug "Complete all"
	/// button walk, indexing the progress lists directly up to this count.
	/// </summary>
	public const int NumObjectives = 3;

	/// <summary>
	/// Rank 1 stage 1 is the lowest valid position; GetNextRank rejects any rank or stage below
	/// these.
	/// </summary>
	public const int InitialRank = 1;
	public const int InitialStage = 1;
	
	/// <summary>
	/// The KTPlay first-time prompt unlocks from rank 2 stage 3 onward; see CanShowKTPlayFTUE.
	/// </summary>
	private const int ShowKTPlayAtRank = 2;
	private const int ShowKTPlayAtStage = 3;
	
	/// <summary>
	/// Last position in normal progression; GetNextRank moves past 9.3 only when the 10.1 flag is
	/// set.
	/// </summary>
	private const int FinalRank = 9;
	private const int FinalStage = 3;

	// -------------------------------
	// State Variables
	// -------------------------------

	// All rank data
	private static List<RankData> RankMetaData;

	// Debug panel only vars
	private static bool Processing;

	// ------------------------------
	// Properties
	// ------------------------------

	public static bool CanShowKTPlayFTUE
	{
		get
		{
			PlayerRank rank = ProfileManager.PlayerProfile.Rank;
			// Compares (Rank, Stage) against 2.3 in order: 2.2 gives false, 2.3 gives true, and
			// 3.1 gives true because any higher rank passes whatever its stage.
			return rank.Rank > ShowKTPlayAtRank || (rank.Rank == ShowKTPlayAtRank && rank.Stage >= ShowKTPlayAtStage);
		}
	}

	// --------------------------------------
	// Public Functions
	// --------------------------------------

	static RankManager()
	{
		// Subscribes to pushed server script messages, so rank updates sent without a request
		// still reach SetRank; the static constructor runs once, so the handler is added once.
		ScriptMessage.Listener += GetMessages;
		Reset();
	}

	/// <summary>
	/// Discards all loaded rank metadata, so lookups return null until SetRankMetadata runs again;
	/// the player's progress in the profile is left as it is.
	/// </summary>
	public static void Reset()
	{
		RankMetaData = new List<RankData>();
	}

	// Get the number of objectives achieved towards the current objective
	public static double GetObjectiveAchieved(int index)
	{
		// Reads progress for one slot of the current stage; each failure path logs and returns 0,
		// so callers get a displayable value without their own checks.
		PlayerRank rankData = ProfileManager.PlayerProfile.Rank;
		if (rankData == null)
		{
			Debug.LogError("CurrentRankData is null");
			return 0;
		}

		if (rankData.ObjectivesAchieved == null)
		{
			Debug.LogError("CurrentRankData.ObjectivesAchieved is null");
			return 0;
		} 

		if (rankData.ObjectivesAchieved.Count <= index)
		{
			Debug.LogError("Not enough objectives in CurrentRankData.ObjectivesAchieved for index {0}", index);
			return 0;
		}
 
		return rankData.ObjectivesAchieved[index];
	}

	// Get the completion status of an objective
	public static bool GetObjectiveComplete(int index)
	{
		// Same guards as GetObjectiveAchieved, with false as the fallback.
		PlayerRank rankData = ProfileManager.PlayerProfile.Rank;
		if (rankData == null)
		{
			Debug.LogError("CurrentRankData is null");
			return false;
		}

		if (rankData.ObjectivesComplete == null)
		{
			Debug.LogError("CurrentRankData.ObjectivesComplete is null");
			return false;
		} 

		if (rankData.ObjectivesComplete.Count <= index)
		{
			Debug.LogError("Not enough objectives in CurrentRankData.ObjectivesComplete for index {0}", index);
			return false;
		}
 
		return rankData.ObjectivesComplete[index];
	}

	// How many objectives are complete?
	public static int NumObjectivesAchieved()
	{
		PlayerRank rankData = ProfileManager.PlayerProfile.Rank;
		if (rankData == null || rankData.ObjectivesComplete == null)
		{
			return 0;
		}
		else
		{
			int numComplete = 0;
			foreach (bool complete in rankData.ObjectivesComplete)
			{
				if (complete)
				{
					numComplete += 1;
				}
			}
			// The count is capped at 3, so a longer completion list still reports at most 3.
			return System.Math.Min(numComplete, 3);
		}
	}

	// Has the player completed all the required objectives?
	public static bool AllObjectivesAchieved()
	{
		PlayerRank rankData = ProfileManager.PlayerProfile.Rank;
		if (rankData == null || rankData.ObjectivesComplete == null)
		{
			return false;
		}
		else
		{
			// An empty completion list passes this loop and counts as all achieved.
			foreach (bool complete in rankData.ObjectivesComplete)
			{
				if (!complete)
				{
					return false;
				}
			}

			return true;
		}
	}

	// Returns the status of a specific prize
	public static bool PrizeCollected(int index)
	{
		PlayerRank rankData = ProfileManager.PlayerProfile.Rank;
		if (rankData == null)
		{
			Debug.LogError("CurrentRankData is null");
			return false;
		}

		if (rankData.PrizesCollected == null)
		{
			Debug.LogError("CurrentRankData.PrizesCollected is null");
			return false;
		}

		if (rankData.PrizesCollected.Count <= index)
		{
			Debug.LogError("Not enough objectives in CurrentRankData.PrizesCollected for index {0}", index);
			return false;
		}

		return rankData.PrizesCollected[index];
	}

	public static bool AllPrizesCollected()
	{
		PlayerRank rankData = ProfileManager.PlayerProfile.Rank;
		if (rankData == null || rankData.PrizesCollected == null)
		{
			return false;
		}
		else
		{
			// Collected flags are checked against the matching metadata record: missing metadata
			// or a count mismatch means not all collected, so an empty flag list only passes when
			// the metadata lists no prizes.
			RankData currentRankData = GetCurrentRankData();
			if (currentRankData == null)
			{
				return false;
			}

			if (rankData.PrizesCollected.Count != currentRankData.Prizes.Count)
			{
				return false;
			}

			foreach (bool collected in rankData.PrizesCollected)
			{
				if (!collected)
				{
					return false;
				}
			}

			return true;
		}
	}



	/// <summary>
	/// Entry point for pushed messages: a missing message is always reported, because mustBePresent
	/// is true, and the payload is parsed like a response's script data.
	/// </summary>
	public static void SetRank(ScriptMessage message)
	{
		if (message == null)
		{
			DebugRankMissing(true);
			return;
		}

		SetRank(message.Data, true);
	}

	public static bool SetRank(GSTypedResponse response, bool mustBePresent = false)
	{
		return SetRank(response, mustBePresent, false);
	}

	/// <summary>
	/// All overloads funnel into the GSData version; mustBePresent only decides whether missing
	/// data is logged as an error, and firstTime skips the objective analytics during login.
	/// </summary>
	public static bool SetRank(GSTypedResponse response, bool mustBePresent, bool firstTime)
	{
		if (response == null)
		{
			DebugRankMissing(mustBePresent);
			return false;
		}

		return SetRank(response.ScriptData, mustBePresent, firstTime);
	}

	public static bool SetRank(GSData data, bool mustBePresent = false)
	{
		return SetRank(data, mustBePresent, false);
	}
	// -------------------------------------------------
	// Set Rank
	// -------------------------------------------------
	public static bool SetRank(GSData data, bool mustBePresent, bool firstTime)
	{
		if (data == null)
		{
			DebugRankMissing(mustBePresent);
			return false;
		}

		// Get members
		GSData jsonData = data.GetGSData("playerRank");
		if (jsonData == null)
		{
			// The rank object is missing from the json completely
			DebugRankMissing(mustBePresent);
			return false;
		}
		
		PlayerRank myRank = ProfileManager.PlayerProfile.Rank;
		// The server copy replaces the profile rank wholesale further down; the local copy is read
		// only for the analytics comparison.
		PlayerRank serverRank = jsonData.ToObject<PlayerRank>();

		if (!firstTime) // Don't log on login
		{
			// Generate pre-RankUp sequence analytics
			if (serverRank.Rank == myRank.Rank && serverRank.Stage == myRank.Stage)
			{
				// First pass counts objectives already complete before this update, so event
				// numbers carry on from there: with one already done and two newly done, the
				// events get indices 2 and 3.
				int eventIndex = 0;
				for (int i = 0; i < NumObjectives; i++)
				{
					BaseRankObjective currObj = GetObjectiveData(i);
					// Completion is judged from achieved counts against the metadata's target
					// Count, not from the ObjectivesComplete flags; a slot with no metadata never
					// counts as complete.
					bool wasPrevComplete = currObj != null && myRank.ObjectivesAchieved[i] >= currObj.Count;
					if (wasPrevComplete)
					{
						eventIndex++;
					}
				}

				for (int i = 0; i < NumObjectives; i++)
				{
					BaseRankObjective currObj = GetObjectiveData(i);
					bool wasPrevComplete = currObj != null && myRank.ObjectivesAchieved[i] >= currObj.Count;
					bool isNowComplete = currObj != null && serverRank.ObjectivesAchieved[i] >= currObj.Count;

					if (isNowComplete && !wasPrevComplete)
					{
						eventIndex++;
						AnalyticsManager.OnRankObjective(eventIndex, currObj.Type);
					}
				}
			}
		}
		
		// Assigned only after the analytics pass, so the comparison above still sees the old local
		// values.
		ProfileManager.PlayerProfile.Rank = serverRank;

		return true;
	}

	public static BaseRankObjective GetObjectiveData(int objectiveIndex)
	{
		RankData rankData = GetCurrentRankData();
		// A missing record, a short objective list or a null entry all fall through to the error
		// log below, which names the player's rank and stage, and null is returned.
		if (rankData != null && rankData.Objectives != null && objectiveIndex < rankData.Objectives.Count)
		{
			BaseRankObjective objective = rankData.Objectives[objectiveIndex];
			if (objective != null)
			{
				return objective;
			}
		}

		PlayerRank profileRank = ProfileManager.PlayerProfile.Rank;
		Debug.LogError(Topic.Rank, "Could not get objective for index: {0} at Rank: {1}:{2}", objectiveIndex, profileRank.Rank, profileRank.Stage);
		return null;
	}

	public static void SetRankMetadata(GSTypedResponse response, bool duplicatePossible)
	{
		if (response == null)
		{
			Debug.LogError(Topic.Rank, "Rank metadata is missing from response!");
		}
		else
		{
			// Unwraps the response's script data; a null response only logs.
			SetRankMetadata(response.ScriptData, duplicatePossible);
		}
	}

	// This is set once, containing all rank objective data
	public static void SetRankMetadata(GSData data, bool duplicatePossible)
	{
		if (data == null)
		{
			Debug.LogError(Topic.Rank, "Rank metadata is missing from response!");
			return;
		}

		// Get members
		List<GSData> jsonData = data.GetGSDataList("playerRankMetadata");

		if (jsonData == null)
		{
			Debug.LogError(Topic.Rank, "Rank metadata is missing from response!");
			return;
		}

		// Each server record is converted, and records whose conversion yields null are skipped
		// without a log.
		List<ServerRankData> serverRankMetaData = jsonData.ToObjectList<ServerRankData>();
		RankData newRankData;
		foreach (ServerRankData serverRankData in serverRankMetaData)
		{
			newRankData = RankData.FromServerRankData(serverRankData);
			if (newRankData != null)
			{
				// Overwrite duplicates
				int numRemoved = RankMetaData.RemoveAll(candidate => newRankData.Rank == candidate.Rank && newRankData.Stage == candidate.Stage);
				// Matching on both Rank and Stage keeps at most one record per position, with the
				// newest copy winning; duplicatePossible only decides whether a replacement is
				// logged as a warning.
				if (numRemoved > 0 && !duplicatePossible)
				{
					Debug.LogWarning(Topic.Rank, "Unexpected duplicate metadata received for Rank, adding: {0}", newRankData);
				}

				// Add new data
				RankMetaData.Add(newRankData);
			}
		}
	}

	// Used to parse a rank objective from ServerRankData.Objectives
	public static BaseRankObjective ParseRankObjectiveFromServer(ServerRankObjective serverData)
	{
		eRankObjectiveType type;
		// The Goal string is matched to the enum by name; a name that fails to parse logs and
		// returns null.
		bool parseSuccess = EnumUtils.TryParse(serverData.Goal, out type);

		if (!parseSuccess)
		{
			Debug.LogError("Failed to parse ServerRankObjective.Goal of {0} to type eRankObjectiveType", serverData.Goal);
			return null;
		}

		BaseRankObjective objective = null;
		switch (type)
		{
			// These types all use the generic objective class; the two true arguments go to its
			// constructor, which decides their meaning.
			case eRankObjectiveType.EarnCash:
			case eRankObjectiveType.EarnGold:
			case eRankObjectiveType.EnterFinal:
			case eRankObjectiveType.EnterMainEvent:
			case eRankObjectiveType.EnterQualifier:
			case eRankObjectiveType.EnterQuickfire:
			case eRankObjectiveType.ExpediteDelivery:
			case eRankObjectiveType.InstallUpgrade:
			case eRankObjectiveType.Race:
			case eRankObjectiveType.SpendCash:
			case eRankObjectiveType.TakePhoto:
			case eRankObjectiveType.WinRace:
			case eRankObjectiveType.WinStreak:
			case eRankObjectiveType.Rematch:
			case eRankObjectiveType.LearnToDrift:
			case eRankObjectiveType.BeatRocky:
			{
				objective = new BaseRankObjective(type, serverData, true, true);
				break;
			}
		
			// Types that carry extra target data get their own objective subclasses from here on.
			case eRankObjectiveType.AchieveEventGoal:
			{
				objective = new AchieveGoalsInTaggedEventsObjective(type, serverData);
				break;
			}

			case eRankObjectiveType.OwnCar:
			{
				objective = new RankOwnCarObjective(type, serverData);
				break;
			}

			case eRankObjectiveType.PlaceBet:
			{
				objective = new RankPlaceBetObjective(type, serverData);
				break;
			}

			case eRankObjectiveType.RacePerformance:
			case eRankObjectiveType.RacePerformanceStreak:
			{
				objective = new RankRacePerformanceObjective(type, serverData);
				break;
			}

			case eRankObjectiveType.RaceWithEdge:
			{
				objective = new RankRaceWithEdgeObjective(type, serverData);
				break;
			}
		
			case eRankObjectiveType.PositionInEvent:
			{
				objective = new RankPositionInEventObjective(type, serverData);
				break;
			}
		
			// Enum values without a case log an error, and null is returned.
			default:
			{
				Debug.LogError("Unrecognised eRankObjectiveType {0} for RankManager.ParseRankObjective", type);
				break;
			}
		}

		return objective;
	}

	public static RankData GetCurrentRankData()
	{
		PlayerRank profileRank = ProfileManager.PlayerProfile.Rank;
		// Null when no record matches the profile's rank and stage, for example before metadata
		// has loaded.
		return RankMetaData.Find(x => x.Rank == profileRank.Rank && x.Stage == profileRank.Stage);
	}

	// Get the next rank
	public static RankData GetNextRankData(bool allow_10_1_Rank)
	{
		int nextRank, nextStage;
		PlayerRank currentRank = ProfileManager.PlayerProfile.Rank;
		// The next position is computed first and then looked up; when computing fails the out
		// values still equal the current position, so the lookup finds the current record.
		GetNextRank(allow_10_1_Rank, currentRank, out nextRank, out nextStage);

		RankData rankData = RankMetaData.Find(x => x.Rank == nextRank && x.Stage == nextStage);

		if (rankData == null)
		{
			Debug.LogError(Topic.Rank, "Cannot get NextRank for: {0}.{1} at {2}", nextRank, nextStage, currentRank);
		}

		return rankData;
	}

	public static bool GetNextRank(bool allow_10_1_Rank, PlayerRank playerRank, out int nextRank, out int nextStage)
	{
		return GetNextRank(allow_10_1_Rank, playerRank.Rank, playerRank.Stage, out nextRank, out nextStage);
	}

	public static bool GetNextRank(bool allow_10_1_Rank, int rank, int stage, out int nextRank, out int nextStage)
	{
		nextRank = rank;
		nextStage = stage;

		// With the flag set, 9.3 advances to 10.1; this branch is tested before the range check,
		// which would otherwise reject it.
		if (allow_10_1_Rank && nextRank == FinalRank && nextStage == FinalStage)
		{
			nextRank += 1;
			nextStage = 1;
		}
		else if (nextRank >= InitialRank && nextStage >= InitialStage && nextRank <= FinalRank && nextStage <= FinalStage)
		{
			// Stages advance within a rank, then roll over: 4.2 becomes 4.3, and 4.3 becomes 5.1.
			if (nextStage < FinalStage)
			{
				nextStage += 1;
			}
			else if (nextRank < FinalRank)
			{
				nextRank += 1;
				nextStage = 1;
			}
			else
			{
				// 9.3 without the flag has no next position, and the out values stay 9.3.
				return false;
			}
		}
		else
		{
			// Input out of range, such as 0.1 or 10.1, returns false and leaves the out values
			// equal to the input.
			return false;
		}

		return true;
	}

	// ------------------------------------------------
	// Private Functions
	// ------------------------------------------------

	private static void RunUnitTests()
	{
		// Checks GetNextRank under both flag settings.
		UnitTestNextRanks(true);
		UnitTestNextRanks(false);
	}

	private static void UnitTestNextRanks(bool allow_10_1_Rank)
	{
		// Walks every valid position from 1.1 to 9.2; each must advance by one stage or roll over
		// to the next rank's first stage.
		UnitTestNextRank(allow_10_1_Rank, 1, 1, true, 1, 2);
		UnitTestNextRank(allow_10_1_Rank, 1, 2, true, 1, 3);
		UnitTestNextRank(allow_10_1_Rank, 1, 3, true, 2, 1);
		UnitTestNextRank(allow_10_1_Rank, 2, 1, true, 2, 2);
		UnitTestNextRank(allow_10_1_Rank, 2, 2, true, 2, 3);
		UnitTestNextRank(allow_10_1_Rank, 2, 3, true, 3, 1);
		UnitTestNextRank(allow_10_1_Rank, 3, 1, true, 3, 2);
		UnitTestNextRank(allow_10_1_Rank, 3, 2, true, 3, 3);
		UnitTestNextRank(allow_10_1_Rank, 3, 3, true, 4, 1);
		UnitTestNextRank(allow_10_1_Rank, 4, 1, true, 4, 2);
		UnitTestNextRank(allow_10_1_Rank, 4, 2, true, 4, 3);
		UnitTestNextRank(allow_10_1_Rank, 4, 3, true, 5, 1);
		UnitTestNextRank(allow_10_1_Rank, 5, 1, true, 5, 2);
		UnitTestNextRank(allow_10_1_Rank, 5, 2, true, 5, 3);
		UnitTestNextRank(allow_10_1_Rank, 5, 3, true, 6, 1);
		UnitTestNextRank(allow_10_1_Rank, 6, 1, true, 6, 2);
		UnitTestNextRank(allow_10_1_Rank, 6, 2, true, 6, 3);
		UnitTestNextRank(allow_10_1_Rank, 6, 3, true, 7, 1);
		UnitTestNextRank(allow_10_1_Rank, 7, 1, true, 7, 2);
		UnitTestNextRank(allow_10_1_Rank, 7, 2, true, 7, 3);
		UnitTestNextRank(allow_10_1_Rank, 7, 3, true, 8, 1);
		UnitTestNextRank(allow_10_1_Rank, 8, 1, true, 8, 2);
		UnitTestNextRank(allow_10_1_Rank, 8, 2, true, 8, 3);
		UnitTestNextRank(allow_10_1_Rank, 8, 3, true, 9, 1);
		UnitTestNextRank(allow_10_1_Rank, 9, 1, true, 9, 2);
		UnitTestNextRank(allow_10_1_Rank, 9, 2, true, 9, 3);
		
		// Only 9.3 behaves differently between the two flag settings.
		if (allow_10_1_Rank)
		{
			UnitTestNextRank(allow_10_1_Rank, 9, 3, true, 10, 1);
		}
		else
		{
			UnitTestNextRank(allow_10_1_Rank, 9, 3, false, 9, 3);
		}

		// Invalid inputs must fail and leave the out values equal to the input.
		UnitTestNextRank(allow_10_1_Rank, -1, -1, false, -1, -1);
		UnitTestNextRank(allow_10_1_Rank, 0, 0, false, 0, 0);
		UnitTestNextRank(allow_10_1_Rank, 0, 1, false, 0, 1);
		UnitTestNextRank(allow_10_1_Rank, 1, 0, false, 1, 0);
		UnitTestNextRank(allow_10_1_Rank, 10, 1, false, 10, 1);
	}

	private static void UnitTestNextRank(bool allow_10_1_Rank, int rank, int stage, bool desiredSuccess, int desiredNextRank, int desiredNextStage)
	{
		bool success;
		int nextRank, nextStage;
		success = GetNextRank(allow_10_1_Rank, rank, stage, out nextRank, out nextStage);
		Debug.AssertEqual(success, desiredSuccess, "return success value");
		Debug.AssertEqual(nextRank, desiredNextRank, "nextRank value");
		Debug.AssertEqual(nextStage, desiredNextStage, "nextStage value");
		Debug.AssertEqual(success, desiredSuccess, "value");
	}

	private static void DebugRankMissing(bool mustBePresent)
	{
		// Missing rank data is only logged when the caller required it; optional lookups stay
		// quiet.
		if (mustBePresent)
		{
			Debug.LogError(Topic.Rank, "Rank is missing from response!");
		}
	}

	private static void GetMessages(ScriptMessage message)
	{
		// Only script messages tagged "RankData" are handled; all others are ignored.
		if (message.ExtCode == "RankData")
		{
			SetRank(message);
		}
	}

	public static IEnumerator RankUp(GenericStatus status)
	{
		// Wraps the callback version in a coroutine that yields once per frame until the callback
		// sets done. status is only ever set to Success, so the caller must reset it before each
		// attempt, as FTUEAutoRankUp does.
		bool done = false;

		RankUp( delegate(LogEventResponse response)
		{
			if (!response.HasErrors)
			{
				status.Set(eGenericStatus.Success);
			}
			done = true;
		} );

		while (!done)
		{
			yield return false;
		}
	}

	public static void RankUp(System.Action<LogEventResponse> callback)
	{
		const string eventKey = "RankUpRequest";
		new LogEventRequest()
			.SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Rank_RankUp)
			.SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Rank_RankUp)
			.SetEventKey(eventKey)
			.LogResponse(ResponseFlags.ShowOverlay,
						 delegate(LogEventResponse response) {

							if (!response.HasErrors)
							{
								// Track number races since last rank for analytics
								int numRacesThisTier = AnalyticsManager.GetNumRacesSinceLastRankup();

								TeamManager.ForceMyTeamLeaderboardRequest();

								// Passing false keeps SetRank from logging a missing rank itself;
								// the branch below reports it and shows the generic server error
								// dialog.
								bool success = RankManager.SetRank(response, false);
								if (!success)
								{
									Debug.LogError(Topic.Rank, "ARG; missing rank data in the response for RankUpRequest!");
									GenericDialogBoxes.ShowGenericServerError();
								}
								else
								{
									// Save off rank data (and new race bonus) from response
									CurrencyManager.UpdateBalances(response);
									ProfileManager.UpdateBlueprintPieces(response.ScriptData);
									RaceBonusManager.CacheRaceBonusFromResponse(response);

									// Metadata is merged only when the response carries it, and
									// false means replacing an existing record is logged as a
									// warning.
									List<GSData> rankMetaData = response.ScriptData.GetGSDataList("playerRankMetadata");
									if (rankMetaData != null)
									{
										RankManager.SetRankMetadata(response, false);
									}

									// track with analytics, pass off the number of races this tier
									AnalyticsManager.OnRankClaim(numRacesThisTier);
								}
							} // Success, without errors

							// Lastly, update crash controller.
							CrashlyticsPlayerData.UpdateRank();

							// Pass response out to the original caller
							if (callback != null)
							{
								// The callback also runs for failed responses, after the local
								// updates.
								callback(response);
							}
						} );
	}

	public static IEnumerator FTUEAutoRankUp()
	{
		// Retry delay in seconds: 1, 2, 4, 8, then it stays at 8.
		int backoff = 1;

		PlayerRank rank = ProfileManager.PlayerProfile.Rank;
		// Runs only at the very start of progression, at rank 1 or below with stage 1 or 2; from
		// 1.3 onward the coroutine ends at once.
		if (rank.Rank <= InitialRank && rank.Stage <= InitialStage + 1)
		{
			GenericStatus status = new GenericStatus();
			// Retries until a rank-up succeeds, with no limit on attempts.
			while (!status.Success)
			{
				// Cleared before each attempt, because RankUp only ever sets Success and never
				// clears it.
				status.ResetToFail();
				yield return CoroutineHelper.StartCoroutine(RankUp(status));
				if (!status.Success)
				{
					yield return new WaitForSeconds(backoff);
					backoff = Mathf.Min(backoff*2, 8);
				}
			}
		}
	}

	[DebugPanelManualGUI]
	private static void RenderDebugPanel()
	{
		PlayerRank profileRank = ProfileManager.PlayerProfile.Rank;
		if (profileRank == null)
		{
			GUILayout.Label("No rank data available");
			return;
		}

		// Controls stay disabled while a debug server call is in flight; each callback clears
		// Processing.
		using (new GuiEnable(!Processing))
		{
			using (DebuggableClassRenderer.Item("Races in this rank"))
			{
				GUILayout.Label(profileRank.Tracking.Races.ToString());
			}

			using (DebuggableClassRenderer.Item("Prizes collected"))
			{
				int numCollected = 0;
				foreach (bool collected in profileRank.PrizesCollected)
				{
					if (collected)
					numCollected++;
				}
				GUILayout.Label(numCollected.ToString());
			}

			using (DebuggableClassRenderer.Item("Rank"))
			{
				int newRank = profileRank.Rank;
				if (GuiUtils.SequenceButtons(ref newRank, InitialRank, FinalRank, n => n+1))
				{
					ProfileManager.PlayerProfile.HighestWagerScreenBetLevelSeen = newRank - 1;

					Processing = true;
					// The local rank changes only after the server accepts it, and the refreshed
					// metadata is merged with duplicates expected.
					MongzsAwesomeServerHacks.SetPlayerRank(newRank,
								delegate(LogEventResponse response) {
									Processing = false;
									if (!response.HasErrors)
									{
										SetRankMetadata(response, true);
										profileRank.Rank = newRank;
										RaceBonusManager.CacheRaceBonusFromResponse(response);
									}
								} );
				}
			}

			using (DebuggableClassRenderer.Item("Stage"))
			{
				int newStage = profileRank.Stage;
				// Stage steps between 1 and NumStages.
				if (GuiUtils.SequenceButtons(ref newStage, InitialStage, NumStages, n => n+1))
				{
					Processing = true;
					MongzsAwesomeServerHacks.SetPlayerStage(newStage,
								delegate(LogEventResponse response) {
									Processing = false;
									if (!response.HasErrors)
									{
										SetRankMetadata(response, true);
										profileRank.Stage = newStage;
										RaceBonusManager.CacheRaceBonusFromResponse(response);
									}
								} );
				}
			}

			// Editing objectives needs metadata for the current position; without it the panel
			// stops here.
			RankData currentData = GetCurrentRankData();
			if (currentData == null)
			{
				GUILayout.Label(string.Format("Couldn't find any rank data on the server for {0}", profileRank));
				return;
			}

			List<BaseRankObjective> objectives = currentData.Objectives;
			int numObjectives = objectives.Count;
			// The progress lists are brought to the metadata's objective count before the sliders
			// below index them slot by slot.
			profileRank.ObjectivesAchieved.Resize(numObjectives, 0);
			profileRank.ObjectivesComplete.Resize(numObjectives, false);


			GUILayout.Label("Level {0}.{1} has {2}:".Args(profileRank.Rank, profileRank.Stage, numObjectives.Item("objective")));
			using (new GuiIndent(20))
			{
				DrawDebugObjectiveSliders(profileRank, objectives);

				using (new GuiHorizontal())
				{
					DrawDebugObjectiveButtons(profileRank, objectives);
				}
			}
		}
	}

	private static void DrawDebugObjectiveSliders(PlayerRank profileRank, List<BaseRankObjective> objectives)
	{
		int numObjectives = objectives.Count;
		for (int i=0; i < numObjectives; ++i)
		{
			BaseRankObjective objective = objectives[i];
			int objectiveTotal = objective.Count;
			int objectiveValue = profileRank.ObjectivesAchieved[i];

			using (DebuggableClassRenderer.Item(objective.Type.ToString()))
			{
				// A slider change rewrites both the count and the completion flag, which becomes
				// true once the count reaches the target.
				if (GuiUtils.IntegerSlider(ref objectiveValue, 0, objectiveTotal))
				{
					profileRank.ObjectivesAchieved[i] = objectiveValue;
					profileRank.ObjectivesComplete[i] = (profileRank.ObjectivesAchieved[i] >= objectiveTotal);
				}

				using (new GuiHorizontal(GuiAlign.Centre, GUILayout.Width(150)))
				{
					// Values are cast to long for the Scale formatting helper.
					GUILayout.Label("{0}/{1}".Args(((long)objectiveValue).Scale(), ((long)objectiveTotal).Scale()));
				}

				GUILayout.Label(profileRank.ObjectivesComplete[i] ? "✓" : "✗", GUILayout.Width(20));
			}
		}
	}

	private static void DrawDebugObjectiveButtons(PlayerRank profileRank, List<BaseRankObjective> objectives)
	{
		// The Reset and Upload callbacks only clear Processing; the local progress is not
		// refreshed from the response.
		if (GUILayout.Button("Reset", GUILayout.ExpandWidth(false)))
		{
			Processing = true;
			MongzsAwesomeServerHacks.ResetPlayerObjectiveData(profileRank,
						delegate(LogEventResponse response) {
							Processing = false;
						} );
		}

		if (GUILayout.Button("Upload", GUILayout.ExpandWidth(false)))
		{
			Processing = true;
			MongzsAwesomeServerHacks.SetPlayerObjectiveData(profileRank,
						delegate(LogEventResponse response) {
							Processing = false;
						} );
		}

		if (GUILayout.Button("Complete all and Upload", GUILayout.ExpandWidth(false)))
		{
			// Max out our objectives
			for (int i=0; i < NumObjectives; ++i)
			{
				profileRank.ObjectivesAchieved[i] = objectives[i].Count;
				profileRank.ObjectivesComplete[i] = true;
			}

			Processing = true;
			MongzsAwesomeServerHacks.SetPlayerObjectiveData(profileRank,
						delegate(LogEventResponse response) {
							Processing = false;
						} );
		}
	}
}
