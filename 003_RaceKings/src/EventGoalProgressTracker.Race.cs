using GameSparks.Api.Requests;

public static partial class EventGoalProgressTracker
{
	/// <summary>
	/// Reports a finished race of an event to the server, which answers with the player's updated
	/// achievements, event goal progress and rank (handled as any other logged event response).
	/// </summary>
	public static void RaceFinished(string eventName, string trackName, CarController car, float playerTime, float opponentTime)
	{
		if (response_handler == null)
		{
			response_handler = handleEventResponse;
		}

		new LogEventRequest()
			.SetEventKey("RaceFinished")
			.SetEventAttribute("eventName", eventName)
			.SetEventAttribute("track", trackName)
			.SetEventAttribute("playerTime", playerTime)
			.SetEventAttribute("opponentTime", opponentTime)
			.LogResponse(Topic.EventSystem, response_handler);
	}
}
