/*
 * Holds one adjustable timeout value per network request, all starting at DefaultTimeout, and lets
 * a debug panel change them at runtime. The static constructor finds the public fields by
 * reflection and replaces each one with any value saved in PlayerPrefs under "Timeout_" plus the
 * field name. RenderDebugPanel draws a row per field and, when a button changes a value, writes it
 * to the field and saves it under that same key. Because both use the same key format, an edit
 * survives a restart: the saved value overrides the initializer on the next load.
 */
using UnityEngine;

[DebuggableClass(DebugPanelFlags.StaticOnly)]
public static class NetworkTimeouts
{
    /// <summary>
    /// Compile-time constant; reflection skips it because it is literal and not init-only, so it
    /// never appears in the panel or in PlayerPrefs.
    /// </summary>
    public const int DefaultTimeout = 10;

    public static int Auth_Authentication = DefaultTimeout;
    public static int Auth_ChangeUserDetails = DefaultTimeout;
    public static int Bank_AddKey = DefaultTimeout;
    public static int Bank_CheckHourly = DefaultTimeout;
    public static int Bank_OpenBox = DefaultTimeout;
    public static int Bank_Synchronise = DefaultTimeout;
    public static int Betting_FinishSeries = DefaultTimeout;
    public static int Currency_ExchangeHandler = DefaultTimeout;
    public static int Currency_Handler = DefaultTimeout;
    public static int Currency_W2EGold = DefaultTimeout;
    public static int DataExchange_Handler = DefaultTimeout;
    public static int Dealer_GetInventory = DefaultTimeout;
    public static int Dealer_Handler = DefaultTimeout;
    public static int Events_UpdatePlayerData = DefaultTimeout;
    public static int Events_Query = DefaultTimeout;
    public static int Goals_Award = DefaultTimeout;
    public static int Goals_ProgressTracker = DefaultTimeout;
    public static int Prize_Handler = DefaultTimeout;
    public static int FacebookSetId_Request = DefaultTimeout;
    public static int FreeBets_Get = DefaultTimeout;
    public static int FreeBets_Increment = DefaultTimeout;
    public static int FreeBets_Reserve = DefaultTimeout;
    public static int FreeBets_Redeem = DefaultTimeout;
    public static int FreeBets_Refund = DefaultTimeout;
    public static int FreeBets_W2EAward = DefaultTimeout;
    public static int FTUE_Command = DefaultTimeout;
    public static int FTUE_InitialiseSkill = DefaultTimeout;
    public static int Lead_GetPositions = DefaultTimeout;
    public static int Lead_GetPositionsAroundMe = DefaultTimeout;
    public static int Lead_Handler = DefaultTimeout;
    public static int Lead_HandlerFromChallengeID = DefaultTimeout;
    public static int Lead_PostTo = DefaultTimeout;
    public static int Matchmake_Matchmake = DefaultTimeout;
    public static int MyCars_BlueprintPurchase = DefaultTimeout;
    public static int MyCars_GetBlueprintCost = DefaultTimeout;
    public static int MyCars_GetSlotCost = DefaultTimeout;
    public static int MyCars_Handler = DefaultTimeout;
    public static int News_Ticker = DefaultTimeout;
    public static int PlayerProf_Request = DefaultTimeout;
    public static int Rank_RankUp = DefaultTimeout;
    public static int Race_BonusHandler = DefaultTimeout;
    public static int Race_FalseStart = DefaultTimeout;
    public static int Race_Finished = DefaultTimeout;
    public static int Race_StartTime = DefaultTimeout;
    public static int Clock_Synchronise = DefaultTimeout;
    public static int Servicing_Expedite = DefaultTimeout;
    public static int Servicing_GetCost = DefaultTimeout;
    public static int Servicing_Handler = DefaultTimeout;
    public static int Servicing_Start = DefaultTimeout;
    public static int Servicing_W2EExpedite = DefaultTimeout;
    public static int Servicing_W2ELaps = DefaultTimeout;
    public static int Session_UpdateStatus = DefaultTimeout;
    public static int Shop_ListGoods = DefaultTimeout;
    public static int Slam_GetGSRTDetails = DefaultTimeout;
    public static int Slam_Handler = DefaultTimeout;
    public static int Upgrades_CarDelivery = DefaultTimeout;
    public static int Upgrades_CarPack = DefaultTimeout;
    public static int Upgrades_Car = DefaultTimeout;
    public static int Upgrades_CarFit = DefaultTimeout;
    public static int Upgrades_GetCosts = DefaultTimeout;
    public static int Upgrades_WatchAd = DefaultTimeout;
    public static int OfferCarPurchase = DefaultTimeout;


    /// <summary>
    /// One text buffer shared by every row's Custom field, so typing in any row edits the same
    /// string.
    /// </summary>
    private static string customString = "0";

    /// <summary>
    /// Preset values, each drawn as one button in every row.
    /// </summary>
    private static int[] timeoutValues = { -1, 1, DefaultTimeout, 20, 100 };

    static NetworkTimeouts() // Load the values of all timeouts out of PlayerPrefs
    {
        // GetFields with no arguments returns only public fields, so the private buffer and
        // presets are never loaded or shown.
        System.Reflection.FieldInfo[] lFields = typeof(NetworkTimeouts).GetFields();
        for (int i = 0; i < lFields.Length; ++i)
        {
            if (lFields[i].IsLiteral && !lFields[i].IsInitOnly)
                continue;

            string lPPKey = "Timeout_" + lFields[i].Name;
            // Without a saved key, the field keeps its initializer value.
            if (PlayerPrefs.HasKey(lPPKey))
                lFields[i].SetValue(null, PlayerPrefs.GetInt(lPPKey));
        }
    }

    [DebugPanelManualGUI]
    static void RenderDebugPanel()
    {
        string lPreviousHeader = string.Empty;
        System.Reflection.FieldInfo[] lFields = typeof(NetworkTimeouts).GetFields();
        for (int i = 0; i < lFields.Length; ++i)
        {
            if (lFields[i].IsLiteral && !lFields[i].IsInitOnly)
                continue;

            // A separator is drawn when the text before the first underscore differs from the
            // previous row's; for example, Auth_ChangeUserDetails followed by Bank_AddKey compares
            // Auth with Bank. The first row never gets one because the header starts empty. A name
            // with no underscore, like OfferCarPurchase, uses its whole name as the prefix.
            if (lPreviousHeader != string.Empty &&
                lFields[i].Name.Split('_')[0] != lPreviousHeader)
                GUILayout.Label(new string('-', 150 + 3));
            lPreviousHeader = lFields[i].Name.Split('_')[0];

            int lCurrentTimeout = (int)lFields[i].GetValue(null);
            // Starts equal to the current value on every call, so nothing is written unless a
            // button in this row returns true during this call.
            int lDesiredTimeout = lCurrentTimeout;

            using (new GuiHorizontal())
            {
                GUILayout.Label(lFields[i].Name, GUILayout.Width(450f));
                GUILayout.Label(lCurrentTimeout.ToString(), GUILayout.Width(100f));

                foreach (int lTimeoutValue in timeoutValues)
                {
                    if (GUILayout.Button(lTimeoutValue.ToString(), GUILayout.Width(100f)))
                        lDesiredTimeout = lTimeoutValue;
                }

                if (GUILayout.Button("Custom", GUILayout.Width(100f)))
                {
                    // Applies the shared text as the new value; if it is not a valid integer, the
                    // text is reset to "0".
                    bool lResult = int.TryParse(customString, out lDesiredTimeout);
                    if (!lResult)
                        customString = "0";
                }
                customString = GUILayout.TextField(customString, GUILayout.Width(100f));

                // Writes the field and persists it at once, with Save flushing to storage, so the
                // static constructor reloads it on the next run.
                if (lDesiredTimeout != lCurrentTimeout)
                {
                    lFields[i].SetValue(null, lDesiredTimeout);

                    string lPPKey = "Timeout_" + lFields[i].Name;
                    PlayerPrefs.SetInt(lPPKey, lDesiredTimeout);
                    PlayerPrefs.Save();
                }
            }
        }
    }
}
