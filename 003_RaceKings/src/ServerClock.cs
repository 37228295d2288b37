/*
 * Keeps an estimate of the server's Unix time by asking the server once and then adding the
 * device's real elapsed seconds to that answer. A coroutine started in Start checks its conditions
 * every frame. After EnableServerClockUpdates, it requests a sync whenever the time is not valid,
 * the app is not paused and NetworkManager reports a connection, and it backs off between failed
 * attempts. OnPaused invalidates the time and cancels the current attempt through the shared
 * CoroutineCancel handle, so a fresh sync follows resume. Synchronise is the single place that
 * makes the time valid, and ServerUnixTime freezes at the last valid moment while it is not.
 */
using System;
using System.Collections;
using UnityEngine;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

[DebuggableClass ()]
public class ServerClock : PersistentSingleton<ServerClock>
{
    #region Constants
    /// <summary>
    /// Bounds, in seconds, of the wait between failed sync attempts.
    /// </summary>
    private const float MinimumDelay = 1.0f;
    private const float MaximumDelay = 8.0f;
    #endregion

    #region Private Variables
    /// <summary>
    /// Current retry wait in seconds; reset to MinimumDelay on success and set to 0 by OnPaused.
    /// </summary>
    private static float Delay = MinimumDelay;

    /// <summary>
    /// Starts false, so no automatic sync happens until EnableServerClockUpdates is called.
    /// </summary>
    private static bool ServerClockUpdatesEnabled;

    /// <summary>
    /// -1 until the first successful sync, which the debug panel's &lt;= 1 checks read as never
    /// synchronised.
    /// </summary>
    private static int LastKnownServerTime = -1;
    private static bool AppPaused;
    /// <summary>
    /// Shared between UpdateCoroutine and OnPaused; replaced before every attempt, so a cancel
    /// raised during one attempt does not carry into the next.
    /// </summary>
    private static WrappedValue<bool> CoroutineCancel;

    private static float LastQueriedAtAppTime = 0.0f;
    /// <summary>
    /// Real time of the last frame at which the time was valid; used to freeze the estimate once it
    /// becomes invalid.
    /// </summary>
    private static float LastKnownGoodAppTime = 0.0f;
    #endregion

    #region Public Properties
    /// <summary>
    /// With a sync at real time 100.0 returning T and a read at 112.6, delta is 12.6 and the result
    /// is T + 13. While invalid it holds at T + (LastKnownGoodAppTime - LastQueriedAtAppTime), e.g.
    /// paused at 150.0 gives a steady T + 50. Before any sync both times are 0, so it returns -1.
    /// </summary>
    public static int ServerUnixTime
    {
        get
        {
            if (ServerTimeValid)
            {
                var currentAppTime = Time.realtimeSinceStartup;
                var deltaTime = currentAppTime - LastQueriedAtAppTime;
                
                // Time going backwards marks the value invalid so UpdateCoroutine resyncs, but
                // this call still returns the extrapolated figure.
                if (deltaTime < 0.0f)
                {
                    Debug.LogError(Topic.Clock, "the app delta time was negative, so the currently known server time can no longer be trusted!");
                    ServerTimeValid = false;
                }
                
                return LastKnownServerTime + Mathf.RoundToInt(deltaTime);
            }
            else
            {
                return LastKnownServerTime + Mathf.RoundToInt(LastKnownGoodAppTime - LastQueriedAtAppTime);
            }
        }
    }
    
    public static DateTime ServerTime
    {
        get
        {
            return ServerUnixTime.FromUnixTimestamp();
        }
    }

    public static bool ServerTimeValid { get; private set; }

    public static double ServerTimeOffset { get; private set; }
    #endregion

    #region MonoBehaviour Functions
    private void Awake()
    {
    }

    private void Start ()
    {
        StartCoroutine( UpdateCoroutine() );
    }

    private void Update()
    {
        // Keeps advancing only while valid, so the invalid branch of ServerUnixTime stops at the
        // last valid frame.
        if (ServerTimeValid)
            LastKnownGoodAppTime = Time.realtimeSinceStartup;
    }
    #endregion
    
    #region Public Static Methods
    public static void EnableServerClockUpdates()
    {
        if (!ServerTimeValid)
            Debug.LogWarning(Topic.Clock, "We are enabling server time updates, but have not set a valid server time yet.");

        ServerClockUpdatesEnabled = true;
    }
    #endregion

    #region Private Methods
    private IEnumerator UpdateCoroutine()
    {
        // Created up front so OnPaused has a handle to set before the first attempt.
        if (CoroutineCancel == null )
            CoroutineCancel = new WrappedValue<bool>();

        while (true)
        {
            if (!AppPaused && !ServerTimeValid && ServerClockUpdatesEnabled && NetworkManager.IsNrtConnected())
            {
                CoroutineCancel = new WrappedValue<bool>();
                
                // Waits until a response arrives or the handle is set; success is judged
                // afterwards by ServerTimeValid.
                yield return StartCoroutine( SynchroniseCoroutine( CoroutineCancel ) );

                if (ServerTimeValid)
                {
                    Delay = MinimumDelay;
                }
                else
                {
                    // Starting from 1 s, consecutive failures wait 1, 2, 4, 8, 8... seconds.
                    yield return StartCoroutine( WaitForRealSeconds.Wait( Delay, CoroutineCancel ) );

                    // A cancel during the wait leaves Delay at the 0 that OnPaused set, rather
                    // than doubling it.
                    if (!CoroutineCancel)
                    {
                        // Doubling 0 would stay 0, so after a pause it is lifted to 1 first,
                        // making the following wait 2 seconds.
                        if (Delay == 0.0f)
                            Delay = MinimumDelay;

                        Delay *= 2.0f;
                        Delay = Mathf.Min( Delay, MaximumDelay );
                    }
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Resuming only clears AppPaused; because pausing cleared ServerTimeValid, UpdateCoroutine
    /// then requests a new sync.
    /// </summary>
    public static void OnPaused( bool paused )
    {
        AppPaused = paused;

        if (paused)
        {
            // Captures the pause moment itself so the frozen estimate includes the frame time up
            // to the pause.
            if (ServerTimeValid)
                LastKnownGoodAppTime = Time.realtimeSinceStartup;
            
            ServerTimeValid = false;
            Delay = 0.0f;
            
            if (CoroutineCancel != null)
                CoroutineCancel.Set( true );
            else
                Debug.LogWarning(Topic.Clock, "CoroutineCancel is null. Seems like we paused before ServerClock is created!");
        }
    }
    #endregion

    #region Synchronise Methods
    /// <summary>
    /// Both app-time fields are set to now, so the next ServerUnixTime read starts from a delta of
    /// 0.
    /// </summary>
    public static void Synchronise( int time, double offset )
    {
        LastKnownServerTime = time;
        
        LastQueriedAtAppTime = Time.realtimeSinceStartup;
        LastKnownGoodAppTime = Time.realtimeSinceStartup;
        
        ServerTimeOffset = offset;
        ServerTimeValid = true;
    }

    private static IEnumerator SynchroniseCoroutine( WrappedValue<bool> coroutineCancel )
    {
        const string eventKey = "QueryServerTime_v01800";
        
        // Captured by the callback: done ends the wait loop, and cancel makes a response that
        // arrives after the caller gave up be ignored.
        var done = false;
        var cancel = false;
        
        new LogEventRequest()
            .SetEventKey( eventKey )
            .SetMaxQueueTimeInSeconds( ServerRequestTimeouts.Clock_Synchronise )
            .SetMaxResponseTimeInSeconds( ServerResponseTimeouts.Clock_Synchronise )
            .LogResponse( Topic.Clock, (response) =>
            {
                // Set first so the wait ends on any response, including errors and missing data.
                done = true;

                // Runs before the cancel check, so version data is processed even from an
                // abandoned request.
                VersionControl.UpdateVersionControlStatus( response.ScriptData );

                if (cancel)
                {
                    Debug.LogWarning( Topic.Clock, "SynchroniseCoroutine() got response, but this request was cancelled, bailing" );
                    return;
                }
                if ( response.HasErrors )
                    return;

                var data = response.ScriptData;

                if (data == null)
                {
                    Debug.LogError( Topic.Clock, "failed to synchronise time with the server because the script data was null!" );
                    return;
                }

                var serverTime = data.GetInt("serverTime");
                
                if (!serverTime.HasValue)
                {
                    Debug.LogError(Topic.Clock, "failed to synchronise time with the server because there was no \"serverTime\" key in the response!");
                    return;
                }

                // A missing offset counts as 0; only serverTime is required.
                var serverTimeOffset = data.GetDouble("serverTimeOffset") ?? 0.0;

                Synchronise( serverTime.Value, serverTimeOffset );
            } );

        while ( !done && !coroutineCancel )
            yield return null;
        
        // Abandons the request so its late callback returns without touching the clock.
        if (!done && coroutineCancel)
            cancel = true;
    }
    #endregion

    #region Debug Methods
    [DebugPanelManualGUI( null )]
    private void RenderDebugPanel()
    {
        using (DebuggableClassRenderer.Item( "Current Local Time", alignment: GuiAlign.None ))
        {
            var currentTime = DateTime.UtcNow;

            GUILayout.Label( "{0} = {1:u}".Args( currentTime.ToUnixTimestamp(), currentTime ) );
        }

        using (DebuggableClassRenderer.Item( "Current Server Time", alignment: GuiAlign.None ))
        {
            if (LastKnownServerTime <= 1)
            {
                GUILayout.Label( "Not Synchronised!" );
            }
            else
            {
                GUILayout.Label( "{0} = {1:u}".Args( ServerUnixTime, ServerTime.ToString("u") ) );
            }
        }

        using (DebuggableClassRenderer.Item( "Last Synchronised", alignment: GuiAlign.None ))
        {
            if (LastKnownServerTime <= 1)
            {
                GUILayout.Label( "Never!" );
            }
            else
            {
                var lastServerTime = LastKnownServerTime.FromUnixTimestamp();

                GUILayout.Label( "{0} = {1:u} @ {2:F3}s (App Uptime)".Args( LastKnownServerTime, lastServerTime, LastQueriedAtAppTime ) );
            }
        }

        using (DebuggableClassRenderer.Item( "ServerTimeValid", alignment: GuiAlign.None ))
            GUILayout.Label( ServerTimeValid.ToString() );

        using (DebuggableClassRenderer.Item( "ServerTimeOffset", alignment: GuiAlign.None ))
            GUILayout.Label( TimeSpan.FromSeconds( ServerTimeOffset ).Format( true ) );

        using (DebuggableClassRenderer.Item( "LastKnownGoodAppTime", alignment: GuiAlign.None ))
            GUILayout.Label( LastKnownGoodAppTime.ToString() );

        GUILayout.Label ( string.Format( "NetworkManager.DebugNrtOnlineStatus(): {0}", NetworkManager.DebugNrtOnlineStatus() ) );

        // Bypasses the update loop's conditions and uses its own handle that nothing sets, so it
        // waits only for the response.
        if (GUILayout.Button( "Force Time Synchronisation" ))
        {
            var cancel = new WrappedValue<bool>();
            
            StartCoroutine( SynchroniseCoroutine( cancel ) );
        }
    }
    #endregion
}
