/*
 * Holds per-request send timeouts, in seconds, as public static int fields that start at
 * DefaultTimeout. The fields are grouped by the text before the underscore in their names. The
 * static constructor replaces any field that has a value saved in PlayerPrefs under
 * "RequestTimeout_" plus the field name, so overrides are in place before any field is first read.
 * The debug panel lists the same fields by reflection and lets a value be picked from presets or
 * typed in. It applies and saves a change at once, so the change persists across launches.
 * ServerClock, for one, passes Clock_Synchronise to SetMaxQueueTimeInSeconds.
 */
using System.Reflection;
using System.Linq;
using UnityEngine;

[DebuggableClass (DebugPanelFlags.StaticOnly)]
public static class ServerRequestTimeouts
{
    /// <summary>
    /// A const, so it cannot be overridden; both reflection loops skip it.
    /// </summary>
    public const int DefaultTimeout = 10;

    /// <summary>
    /// Field names double as PlayerPrefs key suffixes and panel labels, so renaming a field leaves
    /// any override saved under the old name unread.
    /// </summary>
    public static int AdvertRateCheck                      = DefaultTimeout;

    public static int Auth_Authentication                  = DefaultTimeout;
    public static int Auth_ChangeUserDetails               = DefaultTimeout;

    public static int Bank_AddKey                          = DefaultTimeout;
    public static int Bank_CheckHourly                     = DefaultTimeout;
    public static int Bank_OpenBox                         = DefaultTimeout;
    public static int Bank_Synchronise                     = DefaultTimeout;

    public static int Betting_FinishSeries                 = DefaultTimeout;

    public static int Clock_Synchronise                    = DefaultTimeout;

    public static int Currency_ExchangeHandler             = DefaultTimeout;
    public static int Currency_Handler                     = DefaultTimeout;
    public static int Currency_W2EGold                     = DefaultTimeout;
    
    public static int DataExchange_Handler                 = DefaultTimeout;
    
    public static int Dealer_GetInventory                  = DefaultTimeout;
    public static int Dealer_Handler                       = DefaultTimeout;
    
    public static int Events_UpdatePlayerData              = DefaultTimeout;
    public static int Events_Query                         = DefaultTimeout;

    public static int Goals_Award                          = DefaultTimeout;
    public static int Goals_ProgressTracker                = DefaultTimeout;

    public static int FacebookSetId_Request                = DefaultTimeout;

    public static int FreeBets_Get                         = DefaultTimeout;
    public static int FreeBets_Increment                   = DefaultTimeout;
    public static int FreeBets_Reserve                     = DefaultTimeout;
    public static int FreeBets_Redeem                      = DefaultTimeout;
    public static int FreeBets_Refund                      = DefaultTimeout;
    public static int FreeBets_W2EAward                    = DefaultTimeout;

    public static int FTUE_Command                         = DefaultTimeout;
    public static int FTUE_InitialiseSkill                 = DefaultTimeout;

    public static int IAP_Validate                         = DefaultTimeout;

    public static int Lead_GetPositions                    = DefaultTimeout;
    public static int Lead_GetPositionsAroundMe            = DefaultTimeout;
    public static int Lead_Handler                         = DefaultTimeout;
    public static int Lead_HandlerFromChallengeID          = DefaultTimeout;
    public static int Lead_PostTo                          = DefaultTimeout;

    public static int Matchmake_Matchmake                  = DefaultTimeout;

    public static int MyCars_BlueprintPurchase             = DefaultTimeout;
    public static int MyCars_GetBlueprintCost              = DefaultTimeout;
    public static int MyCars_GetSlotCost                   = DefaultTimeout;
    public static int MyCars_Handler                       = DefaultTimeout;
    
    public static int News_Ticker                          = DefaultTimeout;
    
    public static int OfferCar_Purchase                    = DefaultTimeout;

    public static int PlayerProf_Request                   = DefaultTimeout;

    public static int Prize_Handler                        = DefaultTimeout;

    public static int Rank_RankUp                          = DefaultTimeout;

    public static int Race_BonusHandler                    = DefaultTimeout;
    public static int Race_FalseStart                      = DefaultTimeout;
    public static int Race_Finished                        = DefaultTimeout;
    public static int Race_StartTime                       = DefaultTimeout;
    public static int Race_StartTime2                      = DefaultTimeout;

    public static int Servicing_Expedite                   = DefaultTimeout;
    public static int Servicing_GetCost                    = DefaultTimeout;
    public static int Servicing_Handler                    = DefaultTimeout;
    public static int Servicing_Start                      = DefaultTimeout;
    public static int Servicing_W2EExpedite                = DefaultTimeout;
    public static int Servicing_W2ELaps                    = DefaultTimeout;

    public static int Session_UpdateStatus                 = DefaultTimeout;

    public static int Shop_ListGoods                       = DefaultTimeout;

    public static int Slam_GetGSRTDetails                  = DefaultTimeout;
    public static int Slam_Handler                         = DefaultTimeout;

    public static int Team_ChangeMessage                   = DefaultTimeout;
    public static int Team_ChangePassword                  = DefaultTimeout;
    public static int Team_Create                          = DefaultTimeout;
    public static int Team_GetLeaderboard                  = DefaultTimeout;
    public static int Team_GetMyTeam                       = DefaultTimeout;
    public static int Team_GetPrizes                       = DefaultTimeout;
    public static int Team_GlobalLeaderboard               = DefaultTimeout;
    public static int Team_Join                            = DefaultTimeout;
    public static int Team_MakeAdmin                       = DefaultTimeout;
    public static int Team_KickMember                      = DefaultTimeout;
    public static int Team_Leave                           = DefaultTimeout;
    public static int Team_OwnLeaderboard                  = DefaultTimeout;
    public static int Team_Search                          = DefaultTimeout;

    public static int Upgrades_CarDelivery                 = DefaultTimeout;
    public static int Upgrades_CarPack                     = DefaultTimeout;
    public static int Upgrades_Car                         = DefaultTimeout;
    public static int Upgrades_CarFit                      = DefaultTimeout;
    public static int Upgrades_GetCosts                    = DefaultTimeout;
    public static int Upgrades_WatchAd                     = DefaultTimeout;
    
    /// <summary>
    /// Runs once, before the first access to any member, so every reader sees saved overrides.
    /// </summary>
    static ServerRequestTimeouts ()
    {
        // Public and static only, so the private debug fields below are never included.
        var values = typeof( ServerRequestTimeouts ).GetFields( BindingFlags.Public | BindingFlags.Static );

        foreach (var t_FieldInfo in values)
        {
            // IsLiteral without IsInitOnly identifies a const such as DefaultTimeout; SetValue on
            // a const throws, so it is skipped.
            if (t_FieldInfo.IsLiteral && !t_FieldInfo.IsInitOnly)
                continue;

            // Example: Bank_OpenBox reads the key RequestTimeout_Bank_OpenBox. The prefix keeps
            // these keys apart from the response timeouts stored for the same field names.
            var playerPrefsKey = "RequestTimeout_" + t_FieldInfo.Name;

            // Fields without a saved key keep their initializer value.
            if (PlayerPrefs.HasKey( playerPrefsKey ))
                t_FieldInfo.SetValue( null, PlayerPrefs.GetInt( playerPrefsKey ) );
        }
    }

    #region Debug Methods
    /// <summary>
    /// A single text buffer shared by every row, so text typed in one row's box appears in all of
    /// them.
    /// </summary>
    private static string customString = "0";
    /// <summary>
    /// Preset buttons drawn on every row, in this order; DefaultTimeout is 10.
    /// </summary>
    private static int[] timeoutValues = new int[]
    {
        -1,
         1,
        DefaultTimeout,
        20,
        100,
    };

    [DebugPanelManualGUI (null)]
    private static void RenderDebugPanel()
    {
        GUILayout.Label( "Requests that fail to send before their specified request timeout will trigger an error, and will be removed from the send queue\nwithout going to the server." );

        // Empty until the first row has been drawn, so no divider appears above it.
        var currentPrefix = string.Empty;
        var values = typeof( ServerRequestTimeouts ).GetFields( BindingFlags.Public | BindingFlags.Static );

        foreach (var t_FieldInfo in values)
        {
            if (t_FieldInfo.IsLiteral && !t_FieldInfo.IsInitOnly)
                continue;

            // The group is the text before the first underscore: Team_Join gives Team, and a name
            // with no underscore, like AdvertRateCheck, is its own group. A divider is drawn
            // whenever consecutive fields differ in group.
            if (currentPrefix != string.Empty && t_FieldInfo.Name.Split( "_" )[0] != currentPrefix)
                GUILayout.Label( new string( '-', 153 ) );

            currentPrefix = t_FieldInfo.Name.Split( "_" )[0];

            // Every non-const field here is an int, so the unboxing cast holds.
            var currentTimeout = (int)t_FieldInfo.GetValue( null );
            var newTimeout = currentTimeout;

            using (new GuiHorizontal())
            {
                GUILayout.Label( t_FieldInfo.Name, GUILayout.Width( 450.0f ) );
                GUILayout.Label( currentTimeout.ToString(), GUILayout.Width( 100.0f ) );

                // A clicked preset becomes the pending value, and the comparison below applies it
                // in the same frame.
                foreach (var t_Value in timeoutValues)
                    if (GUILayout.Button( t_Value.ToString(), GUILayout.Width( 100.0f ) ))
                        newTimeout = t_Value;

                if (GUILayout.Button( "Custom", GUILayout.Width( 100.0f ) ))
                {
                    // Reads the buffer as it stood before this frame's text field was drawn. A
                    // failed parse gives 0, which then goes on as the new value, and the box is
                    // reset to "0".
                    var success = int.TryParse( customString, out newTimeout );

                    if (!success)
                        customString = "0";
                }

                customString = GUILayout.TextField( customString, GUILayout.Width( 100.0f ) );

                // Writes only on an actual change, so redrawing the panel does not touch
                // PlayerPrefs every frame.
                if (newTimeout != currentTimeout)
                {
                    // Updated live, then saved under the same key format the static constructor
                    // reads, so the next launch restores it.
                    t_FieldInfo.SetValue( null, newTimeout );

                    var playerPrefsKey = "RequestTimeout_" + t_FieldInfo.Name;
                    
                    PlayerPrefs.SetInt( playerPrefsKey, newTimeout );
                    // Flushes to disk at once instead of waiting for the application to quit.
                    PlayerPrefs.Save();
                }
            }
        }
    }
    #endregion
}
