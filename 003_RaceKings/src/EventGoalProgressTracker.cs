using System;
using GameSparks.Api.Responses;
using GameSparks.Core;

/// <summary>
/// Event goal progress tracker.
/// 
/// This class looks at server responses from logged events
/// and updates based on the new data.
/// 
/// Note that the response must contain player data for this to work.
/// </summary>
public static partial class EventGoalProgressTracker {
	
	private static System.Action<LogEventResponse> response_handler;

	/// <summary>
	/// Updates achievements, event goal progress and rank from a
	/// logged event response that carries player data.
	/// </summary>
	private static void handleEventResponse(LogEventResponse response) 
	{
		// not a player data response - do not update status
		bool hasResponseData = (!response.HasErrors && response.ScriptData != null);
		// Error responses, or ones without ScriptData, change nothing.
		if (!hasResponseData) return;


		// update achievements
		if ( response.ScriptData.ContainsKey ("achievements") ) {
			ProfileManager.UpdateAchievements (response.ScriptData);
		}

		// update player goal info
		if (response.ScriptData.ContainsKey("eventGoalProgressData")) {
			var eventGoalProgressSD = response.ScriptData.GetGSData ("eventGoalProgressData");
			ProfileManager.PlayerProfile.ExtractEventGoalProgressData (eventGoalProgressSD);
		}

		// update rank
		if ( response.ScriptData.ContainsKey("playerRank") ) {
			RankManager.SetRank(response.ScriptData, true);
		}
	}

}
