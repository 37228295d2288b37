/*
 * Wraps the BankBoxHandler server event for bank boxes: opening a box, reading and changing key
 * counts, and claiming the hourly key bonus, plus debug panel controls. Each public method sends a
 * LogEventRequest with its own messageType. In the response handler it passes the returned script
 * data to ProfileManager before calling the optional callback. Opening a box goes on in a
 * coroutine, so profile sync for some prize types can finish before the caller hears about the
 * prize. Key counts live in the player profile, since the class keeps no fields of its own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Api.Responses;
using GameSparks.Core;
using GameSparks.Api.Requests;
using UnityEngine;

[DebuggableClass(DebugPanelFlags.StaticOnly)]
public static class BankBoxManager
{
	/// <summary>
	/// Sends the openBox request with the box type as its name string, such as "Gold", and shows an
	/// overlay while waiting; the response goes to OpenBoxCoroutine, which reports the prize and an
	/// error flag.
	/// </summary>
	public static void OpenBox(BankBoxPrize.eBoxType boxType, Action<BankBoxPrize, bool> callback)
	{
		new LogEventRequest()
			.SetEventKey("BankBoxHandler")
			.SetEventAttribute("messageType", "openBox")
			.SetEventAttribute("boxType", boxType.ToString())
			.SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Bank_OpenBox)
			.SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Bank_OpenBox)
			.LogResponse(ResponseFlags.ShowOverlay, (LogEventResponse response) => { CoroutineHelper.StartCoroutine(OpenBoxCoroutine(response, boxType, callback)); });
	}

	/// <summary>
	/// Callback arguments are (prize, failed): (null, true) on a server error, (null, false) when
	/// the reply has no prize, otherwise (prize, false).
	/// </summary>
	static IEnumerator OpenBoxCoroutine(LogEventResponse response, BankBoxPrize.eBoxType boxType, Action<BankBoxPrize, bool> callback)
	{
		if (response.HasErrors)
		{
			Debug.LogError(Topic.BankBox, "Failed to open a bank box! Full error JSON: {0}", response.Errors.JSON);
			callback(null, true);
			yield break;
		}

		GSData data = response.ScriptData;

		// Key counts are applied before the prize check, so they refresh even when no prize comes
		// back.
		ProfileManager.UpdateBankBoxKeys(data);

		GSData prizeData = data.GetGSData("prize");
		if (prizeData == null)
		{
			callback(null, false);
			yield break;
		}

		BankBoxPrize prize = prizeData.ToObject<BankBoxPrize>();

		#region Request additional JSON as required

		BankBoxPrize.ePrizeType parsedPrizeType = EnumUtils.Parse<BankBoxPrize.ePrizeType>(prize.PrizeType);
		// Masks with Cash|Gold (1|2 = 3): a parsed Gold gives 2 & 3 = 2 and takes this branch,
		// while BlueprintPiece (16) or ProPack (256) give 0 and fall through to the checks below.
		if ((parsedPrizeType & (BankBoxPrize.ePrizeType.Cash | BankBoxPrize.ePrizeType.Gold)) != 0)
		{
			// The balance sync is delayed 1.25 seconds and not awaited, so the callback can run
			// before the new balance arrives; the team leaderboard requests are forced at once.
			DeferredAction.Invoke(1.25f, () => { CoroutineHelper.StartCoroutine(ProfileManager.SynchroniseProfileWithServer(eProfileData.Balance)); });
			TeamManager.ForceMyTeamLeaderboardRequest();
			TeamManager.ForceTeamGlobalLeaderboardRequest();
		}
        else if (parsedPrizeType == BankBoxPrize.ePrizeType.BlueprintPiece)
        {
            // Awaited so the profile already holds the new pieces, cars and slots when the
            // callback runs.
            yield return CoroutineHelper.StartCoroutine(ProfileManager.SynchroniseProfileWithServer(eProfileData.OwnedCarSlots | eProfileData.OwnedCars | eProfileData.BlueprintPieces));
        }
        else if (parsedPrizeType == BankBoxPrize.ePrizeType.ProPack)
        {
            yield return CoroutineHelper.StartCoroutine(ProfileManager.SynchroniseProfileWithServer(eProfileData.ProPacks));
        }

        #endregion

        // The callback fires before lifetime currency stats, rank and analytics are updated, so it
        // sees the profile without those changes.
        callback(prize, false);

        ProfileManager.UpdateLifetimeCurrencyStats(data);
		RankManager.SetRank(response, false);
		
		AnalyticsManager.OnGacha(prize);
	}

	/// <summary>
	/// Asks for the current key counts; the callback gets true only when the reply includes a
	/// bankBoxKeys field, which is then stored in the profile.
	/// </summary>
	public static void SynchroniseKeys(Action<bool> callback = null)
	{
		new LogEventRequest()
			.SetEventKey("BankBoxHandler")
			.SetEventAttribute("messageType", "keyCount")
			.SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Bank_Synchronise)
			.SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Bank_Synchronise)
			.LogResponse((LogEventResponse response) =>
			{
				if (response.ScriptData != null && response.ScriptData.ContainsKey("bankBoxKeys"))
				{
					ProfileManager.UpdateBankBoxKeys(response.ScriptData);

					if (null != callback)
					{
						callback(true);
					}
				}
				else
				{
					Debug.LogError(Topic.BankBox, "ARG; The BankBoxHandler's \"keyCount\" response didn't contain a \"bankBoxKeys\" field!");
					if (null != callback)
					{
						callback(false);
					}
				}
			});
	}

	/// <summary>
	/// Changes the keys of one box type by quantity on the server; the debug panel also passes
	/// negative values such as -50. Success is reported as in SynchroniseKeys.
	/// </summary>
	public static void AddKey(BankBoxPrize.eBoxType keyType, int quantity = 1, Action<bool> callback = null)
	{
		new LogEventRequest()
			.SetEventKey("BankBoxHandler")
			.SetEventAttribute("messageType", "addKey")
			.SetEventAttribute("boxType", keyType.ToString())
			.SetEventAttribute("quantity", quantity)
			.SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Bank_AddKey)
			.SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Bank_AddKey)
			.LogResponse((LogEventResponse response) =>
			{
				if (response.ScriptData != null && response.ScriptData.ContainsKey("bankBoxKeys"))
				{
					ProfileManager.UpdateBankBoxKeys(response.ScriptData);

					if (null != callback)
					{
						callback(true);
					}
				}
				else
				{
					Debug.LogError(Topic.BankBox, "ARG; The BankBoxHandler's \"addKey\" response didn't contain a \"bankBoxKeys\" field!");
					if (null != callback)
					{
						callback(false);
					}
				}
			});
	}

	public static void CheckForHourlyBonus(Action<int, int, int> callback = null)
	{
		// No request is sent unless the profile marks a bonus as available; otherwise the callback
		// gets (0, 0, 0) at once.
		if (ProfileManager.PlayerProfile.HourlyBonusAvailable == true)
		{
			// Request a bank box keys refresh if true.
			const string eventKey = "BankBoxHandler";
			const string messageType = "hourlyBonus";
			new LogEventRequest()
				.SetEventKey(eventKey)
				.SetEventAttribute("messageType", messageType)
				.SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Bank_CheckHourly)
				.SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Bank_CheckHourly)
				.LogResponse((LogEventResponse response) =>
				{
					// On errors, missing script data or a missing bankBoxKeys field the handler
					// returns without calling the callback.
					if (response.HasErrors)
					{
						return;
					}

					if (response.ScriptData == null)
					{
						Debug.LogError(Topic.BankBox, "No scriptdata in response to {0}:{1}()", eventKey, messageType);
						return;
					}

					// The last bonus time is taken from the reply before the bankBoxKeys check, so
					// it is updated even if that check fails.
					ProfileManager.UpdateLastHourlyBonus(response.ScriptData);

					if (response.ScriptData.ContainsKey("bankBoxKeys") == false)
					{
						Debug.LogError(Topic.BankBox, "ARG; The BankBoxHandler's \"hourlyBonus\" response didn't contain a \"bankBoxKeys\" field!");
						return;
					}

					PlayerProfile oldState				= ProfileManager.PlayerProfile;
					GSData		 updatedBankBoxKeyState = response.ScriptData.GetGSData("bankBoxKeys");
					
					// Detect the changes, if any, to the users inventory of bankbox keys
					int deltaBronzeKeys = (updatedBankBoxKeyState.GetInt("bronze") ?? 0) - oldState.BronzeKeys;
					int deltaSilverKeys = (updatedBankBoxKeyState.GetInt("silver") ?? 0) - oldState.SilverKeys;
					int deltaGoldKeys	= (updatedBankBoxKeyState.GetInt("gold")   ?? 0) - oldState.GoldKeys;

					// Notify the game that the user has collected the hourly bonus and display anything, if required
					if ((deltaBronzeKeys + deltaSilverKeys + deltaGoldKeys) > 0)
					{
						// Keys are stored only when the total rose; a zero or negative total
						// leaves the profile counts as they were.
						ProfileManager.UpdateBankBoxKeys(response.ScriptData);
						
						// Analytics call begin
						string keyColour		= string.Empty;
						string keyTotalAwarded	= string.Empty;
						// Only the first colour with a positive delta is reported, checked in the
						// order bronze, silver, gold; deltas of 0, 2 and 1 report SilverKeys with
						// "2".
						if (deltaBronzeKeys > 0)
						{
							keyColour		= "BronzeKeys";
							keyTotalAwarded	= deltaBronzeKeys.ToString();
						}
						else if (deltaSilverKeys > 0)
						{
							keyColour		= "SilverKeys";
							keyTotalAwarded = deltaSilverKeys.ToString();
						}
						else if (deltaGoldKeys > 0)
						{
							keyColour		= "GoldKeys";
							keyTotalAwarded = deltaGoldKeys.ToString();
						} 
						AnalyticsManager.OnHourlyBonusCollect(keyColour, keyTotalAwarded);
						// Analytics call end

						HutchSingleton<NotificationsManager>.Get.SetupHourlyBonusNotification();
					}
					// There wasn't a bonus available and we didn't pick up the right amount of keys, generate a warning and correct it
					else if (oldState.IsOnboardingFlagSet(eOnboardingFlag.EventFeedEnabled) == true)
					{
						Debug.LogWarning(Topic.BankBox, "WAT: I was expecting an Hourly Bonus to be available, but it... wasn't. I'll try again later.");
						// Runs only when the EventFeedEnabled onboarding flag is set: backdates
						// the last bonus to 59 minutes before now on the profile read from
						// ProfileManager.PlayerProfile, then saves it.
						oldState.LastHourlyBonus = DateTime.UtcNow.Subtract(new TimeSpan(0, 59, 0)).ToUnixTimestamp();
						oldState.Save();
					}

					if (null != callback)
					{
						// Reached whenever the reply held bankBoxKeys, even when no keys were
						// gained, so callers can get zero or negative deltas.
						callback(deltaBronzeKeys, deltaSilverKeys, deltaGoldKeys);
					}
				});
		}
		else
		{
			if (null != callback)
			{
				callback(0, 0, 0);
			}
		}
	}

#region Debug Panel

	[DebugPanelManualGUI()]
	static void RenderDebugPanel ()
	{
		PlayerProfile profile = ProfileManager.PlayerProfile;

		GUILayout.BeginHorizontal();
		{
			GUILayout.Label(string.Format("Keys: {0}B/{1}S/{2}G", profile.BronzeKeys, profile.SilverKeys, profile.GoldKeys));
			if (GUILayout.Button("30s to comply"))
			{
				MongzsAwesomeServerHacks.SendCommandToServer("AlmostResetHourlyBonus", 0, string.Empty);
				// Alongside the server command, moves the local last bonus time back by 59 minutes
				// 30 seconds.
				ProfileManager.PlayerProfile.LastHourlyBonus = DateTime.UtcNow.Subtract(new TimeSpan(0, 59, 30)).ToUnixTimestamp();
			}
		}
		GUILayout.EndHorizontal();

		// Each row offers steps of 1, 10 and 50 keys in both directions.
		DrawAddKeysDebugButtons(BankBoxPrize.eBoxType.Bronze, new[] { -50, -10, -1, 1, 10, 50 });
		DrawAddKeysDebugButtons(BankBoxPrize.eBoxType.Silver, new[] { -50, -10, -1, 1, 10, 50 });
		DrawAddKeysDebugButtons(BankBoxPrize.eBoxType.Gold, new[] { -50, -10, -1, 1, 10, 50 });
	}

	static void DrawAddKeysDebugButtons(BankBoxPrize.eBoxType keyType, int[] values)
	{
		GUILayout.BeginHorizontal();
		{
			GUILayout.Label(string.Format("Modify {0} Keys:", keyType.ToString()));
			foreach (int value in values)
			{
				// Negative values already carry their minus sign, while positives get a "+"
				// prefix, so 10 shows as "+10"; both call AddKey with the raw value.
				if (value < 0)
				{
					if (GUILayout.Button(string.Format("{0}", value)))
					{
						AddKey(keyType, value);
					}
				}
				else
				{
					if (GUILayout.Button(string.Format("+{0}", value)))
					{
						AddKey(keyType, value);
					}
				}
			}
		}
		GUILayout.EndHorizontal();
	}

#endregion
}
