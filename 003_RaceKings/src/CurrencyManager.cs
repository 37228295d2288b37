/*
 * Keeps soft and premium currency in step with a GameSparks server-side currency handler and
 * mirrors the server's replies into the local profile. Credit, Debit, RemoveAllMoney,
 * SynchroniseBalance and CheckIfPlayerIsSkint each send one log event through
 * CurrencyLogEventRequest, tagged with a message type, amount and premium flag. Their callbacks
 * pass the reply to UpdateBalances, which applies rank, the credit-cap flag, the cash limit and
 * both balances. Store purchase validation instead adds the server-reported currency to the local
 * balances. A debug panel drives credits and debits from log-scale sliders.
 */
using System;
using UnityEngine;
using GameSparks.Api.Responses;
using GameSparks.Api.Requests;
using GameSparks.Core;

[DebuggableClass(DebugPanelFlags.StaticOnly)]
public static class CurrencyManager
{
	#region cap and balances

	/// <summary>
	/// Upper end of the debug sliders, so a dragged value stays within the range a double holds
	/// exactly.
	/// </summary>
	const long PreciseDoubleMaxAsLong = 9007199254740992L; // 2^53
	const long MaxCashLimit = 1000000000000000L; // 10^15

	/// <summary>
	/// Capped is otherwise only changed by UpdateCapped, so this clears it locally until a later
	/// reply carries "creditcap" again.
	/// </summary>
	public static void ResetCapped()
	{
		Capped = false;
	}

	public static bool Capped { get; private set; }

	/// <summary>
	/// Default used until a reply carries "currencyLimit", which UpdateCurrencyLimit copies in.
	/// </summary>
	static long _CashLimit = 1000000000000000L; // 10^15
	public static long CashLimit
	{
		get { return _CashLimit; }
		private set { _CashLimit = value; }
	}

	#endregion


	#region Currency Manager v0.2.4 (obsolete)

	/// <summary>
	/// Guards against subscribing more than once; each extra subscription would run the handler
	/// again for the same purchase and add the currency twice.
	/// </summary>
	private static bool HasRegisteredValidationSucceededEvent = false;

	public static void ListenForPurchaseValidationEvents()
	{
		if (HasRegisteredValidationSucceededEvent)
		{
			Info("Skipping re-registration of g_validationSucceededEvent in ListenForPurchaseValidationEvents()");
			return;
		}

		// The handler is built once and kept in a static field, so the store event always receives
		// the same delegate instance.
		if (g_validationSucceededEvent == null)
		{
			// Handler method for validated purchases
			g_validationSucceededEvent = (string productId, bool isActualSale, object serverResponse) =>
			{
				BuyVirtualGoodResponse validationResponse = serverResponse as BuyVirtualGoodResponse;
				if (validationResponse != null)
				{
					// The reply reports currency added rather than absolute balances, so the
					// amounts are added to the local ones; a null amount counts as zero. For
					// example, balance 500 with Currency1Added 200 becomes 700, and an unchanged
					// balance skips SetBalance.
					long balance = ProfileManager.Balance(false);
					long premiumBalance = ProfileManager.Balance(true);
					long currency1Added = validationResponse.Currency1Added == null ? 0 : (long)validationResponse.Currency1Added;
					long currency2Added = validationResponse.Currency2Added == null ? 0 : (long)validationResponse.Currency2Added;

					long newBalance = balance + currency1Added;
					long newPremiumBalance = premiumBalance + currency2Added;
					Info("{0} purchased", productId);
					if (balance != newBalance)
					{
						ProfileManager.SetBalance(newBalance, false);
					}
					if (premiumBalance != newPremiumBalance)
					{
						ProfileManager.SetBalance(newPremiumBalance, true);
					}
					RankManager.SetRank(validationResponse.ScriptData);

					if ( validationResponse.ScriptData != null  && validationResponse.ScriptData.ContainsKey("bankBoxKeys") )
					{
						// We need to update local bankboxkeys
						ProfileManager.UpdateBankBoxKeys(validationResponse.ScriptData);
					}
					else
					{
						// Only save if we didn't save bankBoxKey
						ProfileManager.Save();
					}
				}
			};
		}

		ZalnoviaStore.g_validationSucceededEvent += g_validationSucceededEvent;
		HasRegisteredValidationSucceededEvent = true;
	}

	#endregion

	#region Credit

	public static void Credit(long amount, bool premiumCurrency, bool obeyCap = true)
	{
		// The server gets "cappedcredit" or "credit", so the cap is applied by the server rather
		// than by this code.
		string messageType = (obeyCap == true) ? ("cappedcredit") : ("credit");
		long creditAmount = amount;
		bool isPremium = premiumCurrency;
		
		// The callback captures no per-call values, so one cached instance serves every credit. It
		// updates balances even when the reply has errors.
		if ( responseCallbackCredit == null )
		{
			responseCallbackCredit = delegate(LogEventResponse response)
			{
				if(response.HasErrors) {
					Error("CREDIT FAILED: {0}", response.Errors.JSON);
				}
				else{
					Info("CREDIT SUCCESSFUL".RichText(RTColor.Lime));
				}
				
				UpdateBalances(response);	
			};
		}
		
		CurrencyLogEventRequest(messageType, creditAmount, isPremium, responseCallbackCredit);
	}

	#endregion

	#region Debit

	public static void Debit(long amount, bool premiumCurrency, Action <LogEventResponse> OnComplete = null)
	{
		// Unlike Credit, a fresh delegate is made per call because it captures OnComplete, which
		// runs only after the balances are updated.
		CurrencyLogEventRequest(
			"debit", amount, premiumCurrency, 
			delegate(LogEventResponse response)
			{
				if(response.HasErrors) 
				{
					Error("DEBIT FAILED: {0}", response.Errors.JSON);
				}
				else
				{
					Info("DEBIT SUCCESSFUL".RichText(RTColor.Lime));
				}
				
				UpdateBalances(response);
				if (OnComplete != null)
				{
					OnComplete(response);
				}	
			});
		}

	#endregion

	#region Banker

	public static void RemoveAllMoney(bool premiumCurrency, Action <bool> callback = null)
	{
		// The amount debited is the local balance at call time, not a server value.
		long balance = ProfileManager.Balance(premiumCurrency);
		CurrencyLogEventRequest(
			"debit", balance, premiumCurrency, 
			delegate(LogEventResponse response)
			{
				if(response.HasErrors) 
				{
					Error("DEBIT ALL FAILED: {0}", response.Errors.JSON);
				}
				else
				{
					Info("DEBIT ALL SUCCESSFUL".RichText(RTColor.Lime));
				}
				
				// The callback gets true only when the reply carried both balance keys.
				bool isSuccess = UpdateBalances(response);
				if (callback != null)
				{
					callback(isSuccess);
				}
			}
		);
	}

	#endregion

	#region Sync value

	public static void SynchroniseBalance()
	{
		Info("SynchroniseBalance");

		string messageType = "balance";

		if ( responseCallbackSync == null )
		{
			responseCallbackSync = delegate(LogEventResponse response)
			{
				if (UpdateBalances(response))
				{
					Info("SYNCHRONISING BALANCE SUCCESSFUL".RichText(RTColor.Lime));
				}
				else
				{
					Error("SYNCHRONISING BALANCE FAILURE");
				}
			};
		}

		// The short overload sends amount 0 and premium false.
		CurrencyLogEventRequest(messageType, responseCallbackSync);
	}

	#endregion

	#region skint request

	public static void CheckIfPlayerIsSkint(Action<bool> callback = null)
	{
		Info("CheckIfPlayerIsSkint");
		
		CurrencyLogEventRequest(
			"skint",
			(LogEventResponse response) =>
			{
				if (response.HasErrors)
				{
					Error("ARG; failed to check if the player was skint!");
					if (callback != null)
						callback(false);
				}
				else
				{
					GSData data = response.ScriptData;

					// Balances are applied before wasSkint is read. The callback gets false on an
					// error or a missing key, otherwise the server's answer.
					UpdateBalances(data);

					bool? wasSkint = data.GetBoolean("wasSkint");

					if (!wasSkint.HasValue)
					{
						Error("ARG; there was no \"wasSkint\" key in the message data!");
						if (callback != null)
							callback(false);
					}
					else
					{
						bool reallySkint = (bool)wasSkint;
						if ( reallySkint )
						{
							Info("The player was skint; heeeeere comes Rick with a free bet");
						}
						else
						{
							Warn("WAT. The server says the player isn't skint; balance was probably out-of-sync.");
						}
						if (callback != null)
							callback(reallySkint);
					}
				}
			}
		);
	}

	#endregion

	#region helper functions

	private static void CurrencyLogEventRequest (string messageType, Action<LogEventResponse> callback)
	{
		CurrencyLogEventRequest (messageType, 0, false, callback);
	}
	
	private static void CurrencyLogEventRequest (string messageType, long amount, bool premiumCurrency, Action<LogEventResponse> callback)
	{
		Info("CurrencyManager [{0}]: amount {1} premium? {2}", messageType, amount, premiumCurrency);
		
		// Every message type uses this one event key, and the "messageType" attribute tells them
		// apart. The premium flag goes as bool.ToString text, "True" or "False".
		string messageKey = "CurrencyHandler_v066";
		
		new LogEventRequest()
			.SetEventKey(messageKey)
			.SetEventAttribute(
				"messageType", messageType)
			.SetEventAttribute(
				"amount", amount)
			.SetEventAttribute(
				"premium", premiumCurrency.ToString())
			.SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Currency_Handler)
			.SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Currency_Handler)
			.LogResponse(LogTopic, callback);
	}	

	public static bool UpdateBalances(GSTypedResponse response)
	{
		// On error the Errors data is parsed instead of ScriptData, so a failed request can still
		// update rank, cap, limit and balances.
		return (response == null) ? false : UpdateBalances(!response.HasErrors ? response.ScriptData : response.Errors);
	}
	public static bool UpdateBalances(GSData data)
	{
		// Abort if the data is null
		if (data == null)
			return false;

		// Update the player's level
		RankManager.SetRank(data);
		
		// Update the cap flags
		UpdateCapped(data);

		// Update the cash limit
		UpdateCurrencyLimit(data);
		
		// Update the respective balances from the server data
		bool balance = UpdateBalanceWorker(data, false);
		// UpdateBalanceWorker returns true whenever its key is present, whether or not the value
		// differs, so the save below follows presence of either key.
		bool balancePremium = UpdateBalanceWorker(data, true);
		
		// If either currency changed, save the profile
		if (balance || balancePremium)
			ProfileManager.Save();
		
		// True only when both balance keys were present.
		return balance && balancePremium;
	}
	
	public static void UpdateCapped(GSData data)
	{
		// An absent key leaves Capped as it was; the same holds for the limit below.
		bool? instance = data.GetBoolean("creditcap");
		
		if(instance.HasValue)
			Capped = instance.Value;
	}

	private static void UpdateCurrencyLimit(GSData data)
	{
		long? limit = data.GetLong("currencyLimit");
		
		if(limit.HasValue)
			CashLimit = limit.Value;
	}
	
	private static bool UpdateBalanceWorker(GSData data, bool premiumCurrency)
	{
		// Soft currency is read from "balance1" and premium from "balance2".
		string key = !premiumCurrency ? "balance1" : "balance2";
		
		// The number is read as a double and cast to long, which drops any fraction, so 12.9
		// becomes 12.
		double? instance = data.GetDouble(key);
		if (instance == null)
			return false;

		// IEEE 754 64-bit floating point value will overflow if the cast value is too big.
		const double maxDouble = long.MaxValue - 1ul; // This is the actual representable value: 9223372036854775807 => 9223372036854775808
		long v = 0;
		// Values above the constant are clamped to long.MaxValue before the cast.
		if (instance.Value > maxDouble)
		{
			Error("Value for {0} > {1:N0}: {2:N0}?!", key.Quote(), long.MaxValue, instance.Value);
			v = long.MaxValue;
		}
		else
			v = (long)instance.Value;

		ProfileManager.SetBalance(v, premiumCurrency);
		return true;
	}
	#endregion
	
	#region Debug

	#region Currency Manager Debug

	[DebugPanelManualGUI]
	private static void RenderDebugPanel()
	{
		ObeyCap = GUILayout.Toggle(ObeyCap, "Obey Currency Cap", GUILayout.ExpandWidth(false));

		GUILayout.Label(string.Format("Cash Limit: {0:N0}", CashLimit));

		using (new GuiHorizontal()) {
			GUILayout.Label ("Soft Currency", GUILayout.Width (150f), GUILayout.ExpandWidth (false));
			CashRenderer.RenderControl ();
		}
		using (new GuiHorizontal()) {
			GUILayout.Label ("Hard Currency", GUILayout.Width (150f), GUILayout.ExpandWidth (false));
			PremiumRenderer.RenderControl ();
		}

		if (GUILayout.Button("Sync Currency"))
			CurrencyManager.SynchroniseBalance();
	}
	
	public static void LogBalanceChange(long oldBalance, long newBalance, bool premiumCurrency)
	{
		// Logs old value, signed difference and new value, for example "Cash balance: 1,000
		// —(+250)→ 1,250".
		Info("{0}: {1} {2}{3}{4} {5}",	
				(!premiumCurrency ? "Cash balance" : "Gold balance").LogRichText(RTColor.Yellow),
				oldBalance.ToString("N0").LogRichText(RTColor.LightBlue),
				"—(".RichText(RTColor.Yellow),
				(newBalance - oldBalance).ToString("+#,0;-#,0").LogRichText(RTColor.LightBlue),
				")→".RichText(RTColor.Yellow),
				newBalance.ToString("N0").LogRichText(RTColor.LightBlue)
			);
	}
	#endregion

	#region CurrencyManager Debug

	/// <summary>
	/// Topic used by Warn, Error and the LogResponse of every request.
	/// </summary>
	static Topic LogTopic = Topic.CurrencyManager;
	
	static void Info(string format, params object[] args)
	{
		// Don't add this to the log for production as it is hundreds of lines of spam in the library
	}

	static void Warn(string format, params object[] args)
	{
		Debug.LogWarning(LogTopic, format, args);
	}
	
	static void Error(string format, params object[] args)
	{
		Debug.LogError(LogTopic, format, args);
	}


	// Just a slider and text
	private class CurrencyRenderer
	{
		private bool Premium;
		/// <summary>
		/// Holds the slider value; while the mouse is down it is not overwritten from the profile,
		/// so the drag survives repaints.
		/// </summary>
		private long ValueCache = -1;
		private DateTime LastChange;
		private bool mouseDown;
		private bool capped;

		public CurrencyRenderer(bool premium) {
			Premium = premium;
		}

		public void RenderControl() {
			// Once the mouse is released, the displayed value follows the profile balance again.
			if (!mouseDown)
				ValueCache = ProfileManager.Balance (Premium);

			switch (Event.current.type) {
			case EventType.MouseDown:
				mouseDown = true;
				break;
			case EventType.MouseUp:
				{
					mouseDown = false;
					long newCash = ProfileManager.Balance (Premium);

					// reset credit cap flag
					capped = false;
					
					// On release the slider value is compared with the profile balance, and the
					// difference is credited or debited. For example, balance 1,000 dragged to
					// 5,000 credits 4,000, and dragged to 300 debits 700.
					if (ValueCache > newCash)
						CurrencyManager.Credit (ValueCache - newCash, Premium, ObeyCap);

					if (newCash > ValueCache)
						CurrencyManager.Debit (newCash - ValueCache, Premium);
					break;
				}
			}

			using (new GuiHorizontal())
			{
				using (new GuiColour(capped ? Color.red : Color.white))
				{
					GUILayout.Label (ValueCache.Scale (), GUILayout.Width (75), GUILayout.ExpandWidth (false));

					const float _MIN = -0.4f;
					float currentValue = Mathf.Log10 (ValueCache);
					// The slider works in log10, from -0.4 up to log10 of 2^53. At the left end
					// 10^-0.4 is about 0.4, which rounds to 0.
					float newValue = GUILayout.HorizontalSlider (currentValue, _MIN, Mathf.Log10 (PreciseDoubleMaxAsLong), GUILayout.ExpandWidth (true));
					if (currentValue != newValue) {
						long newCash = (long)Math.Round (Mathf.Pow (10, newValue));
						// A negative result from the cast is replaced by the top of the slider
						// range.
						if (newCash < 0)
							newCash = PreciseDoubleMaxAsLong;
						ValueCache = newCash;
					}
				}
			}
		}
	}

	/// <summary>
	/// One renderer per currency, each with its own drag state.
	/// </summary>
	private static CurrencyRenderer CashRenderer = new CurrencyRenderer (false);
	private static CurrencyRenderer PremiumRenderer = new CurrencyRenderer (true);

	/// <summary>
	/// Toggled in the debug panel and passed to Credit, choosing between "cappedcredit" and
	/// "credit".
	/// </summary>
	private static bool ObeyCap = true;

	private static System.Action <GameSparks.Api.Responses.LogEventResponse> responseCallbackCredit;
	private static System.Action <GameSparks.Api.Responses.LogEventResponse> responseCallbackSync;
	private static System.Action <string, bool, object> g_validationSucceededEvent;

	#endregion

	#endregion
}
