using System;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Core;

/// <summary>
/// The player's free bets: races they can enter at a stake without paying it. The server keeps them and
/// answers each request with the player's free bets, which replace the profile's copy.
/// </summary>
public static class FreeBetManager
{
	private const Topic LogTopic = Topic.Bets;
	private const string MessageKey = "FreeBetHandler";

	public static List<FreeBetData> GetAvailableFreeBets(int wager)
	{
		int now = ServerClock.ServerUnixTime;
		return ProfileManager.PlayerProfile.FreeBets.FindAll(freeBet => freeBet.Bet == wager && freeBet.ExpiryDate > now);
	}

	public static void ReserveFreeBet(int bet, Action<bool> callback)
	{
		FreeBetRequest("reserve", bet, ServerRequestTimeouts.FreeBets_Reserve, ServerResponseTimeouts.FreeBets_Reserve, callback);
	}

	public static void RefundFreeBet(long bet)
	{
		FreeBetRequest("refund", bet, ServerRequestTimeouts.FreeBets_Refund, ServerResponseTimeouts.FreeBets_Refund, null);
	}

	public static void WTEAwardFreeBet(int bet)
	{
		FreeBetRequest("w2eAward", bet, ServerRequestTimeouts.FreeBets_W2EAward, ServerResponseTimeouts.FreeBets_W2EAward, null);
	}

	private static void FreeBetRequest(string messageType, long bet, int queueTimeout, int responseTimeout, Action<bool> callback)
	{
		new LogEventRequest()
			.SetEventKey(MessageKey)
			.SetEventAttribute("messageType", messageType)
			.SetEventAttribute("bet", bet)
			.SetMaxQueueTimeInSeconds(queueTimeout)
			.SetMaxResponseTimeInSeconds(responseTimeout)
			.LogResponse(LogTopic, messageType, response =>
			{
				bool success = !response.HasErrors;

				if (success && response.ScriptData != null && response.ScriptData.ContainsKey("freeBets"))
				{
					ProfileManager.PlayerProfile.FreeBets = response.ScriptData.GetGSDataList("freeBets").ToObjectList<FreeBetData>();
				}

				if (callback != null)
				{
					callback(success);
				}
			});
	}
}
