using UnityEngine;
using System.Collections.Generic;
using System;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

/// <summary>
/// Static holder for one prize query at a time; results stay here until the prize screen reads
/// them.
/// </summary>
public class EventPrizeManager : MonoBehaviour
{
	private static List<EventPrize> UnawardedPrizes = new List<EventPrize>();
	private static bool RequestInProgress = false;
	/// <summary>
	/// Set when a response arrives, not when the request is sent, so the requery window counts from
	/// the reply.
	/// </summary>
	private static int LastRequestTime = 0;

	public static eProfileData DataToSync { get; private set; }
	public static bool CashAwarded { get; private set; }

	public static void PrizesToAward( Action<bool> callback )
	{
		// If there's a request already in flight, fail early to avoid thundering-herd problems
		if ( RequestInProgress == true ) {
			callback( false );
			return;
		}

		// If we have recently requested the event prize list, do not request again - we might get caught in a loop
		int now = DateTimeExtensions.UnixUtcNow();
		// Example: threshold 60, last reply at 1000, call at 1030 gives 30 < 60, so the call is
		// refused without a request.
		if ( now - LastRequestTime < NetworkManager.PanicLevers.EventPrizeRequeryThreshold ) {
			callback( false );
			return;
		}

		// Set before sending so that calls made while this request is pending fail early at the
		// check above.
		RequestInProgress = true;
		DataToSync = eProfileData.None;
		CashAwarded = false;
		// A new list is assigned rather than clearing the old one, so a list already handed out by
		// GetUnawardedPrizes keeps its contents.
		UnawardedPrizes = new List<EventPrize>();

		// Call CloudCode, and if there are prizes to award, we must award
		// them before asking for the full profile because otherwise our lifetime
		// stats will be wrong.
		string code = "EventPrizeHandler_1_050";
		new LogEventRequest()
			.SetEventKey( code )
			.SetMaxQueueTimeInSeconds( ServerRequestTimeouts.Prize_Handler )
			.SetMaxResponseTimeInSeconds( ServerResponseTimeouts.Prize_Handler )
			.LogResponse( Topic.Prize, ResponseFlags.AllowEmpty, response =>
		{
			// Cleared and stamped before the error check, so a failed reply still starts the
			// requery window.
			RequestInProgress = false;
			LastRequestTime = DateTimeExtensions.UnixUtcNow();

			if ( response.HasErrors ) {
				callback( false );
				return;
			}

			bool success = EventPrize.ExtractEventPrizes( response, "prizes", out UnawardedPrizes );
			// Counted before filtering removes EventGoal prizes; needed below to tell "no prizes"
			// apart from "only server-side prizes".
			int totalPrizeCount = UnawardedPrizes.Count;

			// Sort the prizes, and send analytics
			FilterSortReportAnalyticsAndSetupSyncForPrizes();

			if ( totalPrizeCount > 0 ) {
				ProfileManager.UpdateLifetimeCurrencyStats( response.ScriptData );
			}

			// If all the prizes were server-side, sync the profile now
			if ( UnawardedPrizes.Count == 0 && totalPrizeCount > 0 ) {
				CurrencyManager.SynchroniseBalance();
				CoroutineHelper.StartCoroutine( ProfileManager.SynchroniseProfileWithServer( DataToSync ) );
			}

			// Return the meat of the task.
			if ( callback != null )
			{
				// True only when extraction succeeded and at least one prize is left to show on
				// screen.
				callback( success == true && UnawardedPrizes.Count > 0 );
			}
		} );
	}

	/// <summary>
	/// Returns the live list, not a copy; the next query replaces it with a new list.
	/// </summary>
	public static List<EventPrize> GetUnawardedPrizes()
	{
		return UnawardedPrizes;
	}

	/// <summary>
	/// Order matters: analytics and sync flags cover every prize, including EventGoal, before those
	/// are filtered out and the rest sorted.
	/// </summary>
	private static void FilterSortReportAnalyticsAndSetupSyncForPrizes()
	{
		// Everyone who gets prizes needs to sync achievements
		DataToSync |= eProfileData.Achievements;

		foreach ( EventPrize prize in UnawardedPrizes )
		{
			if ( prize.AwardType == "Team" )
			{
				Debug.LogWarning( Topic.Analytics, "Got team prize: should do analytics here, probably!" );
			}
			else if ( prize.AwardType == "TopDown" )
			{
				PrizeAnalyticsData data = GetEventPrizeAnalyticsData( prize.PrizeBand );
				AnalyticsManager.OnRankPrizeCollect( prize.EventName, prize.PlayerRank.ToString(), data );
			}
			else if ( prize.AwardType == "EventGoal" )
			{
				// Only EventGoal sub-prizes add sync flags or set CashAwarded; TopDown and Team
				// prizes add nothing beyond Achievements.
				foreach ( PrizeBandPrize subPrize in prize.PrizeBand.Prizes )
				{
					switch ( subPrize.PrizeTypeEnum )
					{
						case eRaceEventPrizeType.Cash:
							CashAwarded = true;
							break;

						case eRaceEventPrizeType.Car:
							DataToSync |= eProfileData.OwnedCars;
							DataToSync |= eProfileData.OwnedCarSlots;
							break;

						case eRaceEventPrizeType.BronzeKeys:
						case eRaceEventPrizeType.SilverKeys:
						case eRaceEventPrizeType.GoldKeys:
							DataToSync |= eProfileData.BankBoxKeys;
							break;

						case eRaceEventPrizeType.ProPack:
							DataToSync |= eProfileData.ProPacks;
							break;

						case eRaceEventPrizeType.Blueprint:
							DataToSync |= eProfileData.BlueprintPieces;
							DataToSync |= eProfileData.OwnedCars;
							DataToSync |= eProfileData.OwnedCarSlots;	// In case we complete it
							break;
					}
				}

				PrizeAnalyticsData data = GetEventPrizeAnalyticsData( prize.PrizeBand );
				AnalyticsManager.OnProgressPrizeCollect( prize.PrizeBand.Goal, prize.PrizeBand.GoalTarget, data, prize.EventName, false );
			}
			else
			{
				Debug.LogError( Topic.Prize, "Eh? Unknown award type: {0}", prize.AwardType );
			}
		}

		// Strip out the prizes which have already been awarded on the backend
		UnawardedPrizes = UnawardedPrizes.FindAll( prize => prize.AwardType != "EventGoal" );

		// They still need to be sorted or they will be seen in the wrong order, but not until after we've spammed analytics!
		UnawardedPrizes.Sort();
	}

	public struct PrizeAnalyticsData
	{
		public string GoldAwarded;
		public string CashAwarded;
		public string XpAwarded;
		public string CarPartsAwarded;
		public string GachaAwarded;
	}

	/// <summary>
	/// Fields left unset stay null; Car and ProPack set nothing. If a band holds two prizes of one
	/// type, the later one wins.
	/// </summary>
	public static PrizeAnalyticsData GetEventPrizeAnalyticsData( PrizeBand prizeBand )
	{
		PrizeAnalyticsData data = new PrizeAnalyticsData();

		foreach ( PrizeBandPrize prize in prizeBand.Prizes )
		{
			switch ( prize.PrizeTypeEnum )
			{
				case eRaceEventPrizeType.Cash:
					data.CashAwarded = prize.PrizeValue;
					break;

				case eRaceEventPrizeType.Gold:
					data.GoldAwarded = prize.PrizeValue;
					break;

				case eRaceEventPrizeType.Car:
					// Not supported (2015-03)
					break;

				case eRaceEventPrizeType.XP:
					data.XpAwarded = prize.PrizeValue;
					break;

				case eRaceEventPrizeType.BronzeKeys:
				case eRaceEventPrizeType.SilverKeys:
				case eRaceEventPrizeType.GoldKeys:
					data.GachaAwarded = prize.PrizeValue;
					break;

				case eRaceEventPrizeType.ProPack:
					// Not supported (2015-03)
					break;

				case eRaceEventPrizeType.Blueprint:
					data.CarPartsAwarded = GetBlueprintStringForAnalytics( prize );
					break;
			}
		}

		return data;
	}

	private static string GetBlueprintStringForAnalytics( PrizeBandPrize prize )
	{
		string make  = !string.IsNullOrEmpty( prize.PrizeClass ) ? prize.PrizeClass : "unknown";
		string model = "unknown";
		string trim  = "unknown";

		if ( !string.IsNullOrEmpty( prize.PrizeValue ) )
		{
			// PrizeValue is read as "model/trim". Example: class "M", value "A/B", count 3 gives
			// "M.A.B.3".
			string[] carVariantCode = prize.PrizeValue.Split( "/" );
			model = carVariantCode[0];
			trim  = carVariantCode[1];
		}

		return string.Format( "{0}.{1}.{2}.{3}", make, model, trim, prize.BlueprintOrProPackCount );
	}

	/// <summary>
	/// Event goal prizes are awarded on the backend, so they are not shown on the screen
	/// </summary>
	private static bool IncludeInScreen( EventPrize prize )
	{
		return prize.AwardType != "EventGoal";
	}
}
