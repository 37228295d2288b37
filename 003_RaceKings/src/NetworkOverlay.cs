/*
 * Shows a no-connection overlay while the app is offline, checking the connection every 30 fixed
 * updates after a startup delay. While the metrics state is Normal, it reports the outage start,
 * its ongoing duration and the recovery to AnalyticsManager. Awake builds the overlay from a
 * Resources prefab; if that fails the reference stays null and FixedUpdate does nothing. While the
 * overlay is up, it also brings in the screen blanker or highlights the navbar back button, and it
 * flashes the prefab's message after a delay.
 */
using UnityEngine;

public class NetworkOverlay : SimpleSingleton<NetworkOverlay>
{
    public eNetworkOverlayMetricsState NetworkOverlayMetricsState;

    private NetworkOverlayUI NetworkOverlayUI;

    public bool Enabled { get; set; }
    public bool EnableBlockingOverlay { get; set; }
    public bool ForceMessageOn { get; set; }

    /// <summary>
    /// This is counted in FixedUpdate calls, not in real seconds.
    /// </summary>
    private const int OneSecond = 60;
    /// <summary>
    /// Starting at -720 means the first connection check runs on the 721st FixedUpdate. Each check
    /// resets the count to -30, which gives one check per 30 calls after that.
    /// </summary>
    private int FixedUpdateCount = -(OneSecond * 12);

    private float OverlayActiveTime;
    private bool FirstUpdateAfterAppResumed;

    private System.DateTime TimeMetricFirstSent;
    private System.DateTime TimeMetricSendNext;

    bool TurnOffScreenBlanker = false;

    public static bool Connected()
    {
        // All four must hold: device reachability, the NRT link, a valid server clock and finished
        // online start-up.
        return Application.internetReachability != NetworkReachability.NotReachable && NetworkManager.IsNrtConnected() && ServerClock.ServerTimeValid && Boot.OnlineInitialised;
    }

    void Awake()
    {
        NetworkOverlayMetricsState = eNetworkOverlayMetricsState.Normal;

        // Load and setup the overlay from the prefab
        string resPath = "Screens/Widgets/Wifi/NetworkOverlay";

        GameObject go = Resources.Load<GameObject>(resPath);

        if (go == null)
        {
            Debug.LogError("Failed to load NetworkOverlay prototype from: {0}", resPath);
            return;
        }

        GameObject instance = Instantiate(go) as GameObject;

        if (instance == null)
        {
            Debug.LogError("Failed to instantiate NetworkOverlay prefab");
            return;
        }

        // Cache the key components of the overlay prefab
        NetworkOverlayUI = instance.GetComponent<NetworkOverlayUI>();

        if (NetworkOverlayUI == null)
        {
            Debug.LogError("Failed to find NetworkOverlayUI in NetworkOverlay prefab");
            return;
        }

        // Setup the overlay
        NetworkOverlayUI.transform.SetParent(transform);
        NetworkOverlayUI.gameObject.SetActive(false);
        Enabled = true;

        EnableBlockingOverlay = true;
    }

    void FixedUpdate()
    {
        if (NetworkOverlayUI == null)
        {
            return;
        }

        if (FixedUpdateCount >= 0)
        {
            FixedUpdateCount = -(OneSecond / 2);

            bool connected = Connected();
            // The overlay stays hidden while Enabled is off or any DialogBox screen is open, even
            // when the app is offline.
            bool shouldBeActive = Enabled && !connected && ScreenManager.FindScreen<DialogBox>() == null;

            if (NetworkOverlayUI.gameObject.activeSelf != shouldBeActive)
            {
                NetworkOverlayUI.gameObject.SetActive(shouldBeActive);

                if (shouldBeActive)
                {
                    // The outage start is the basis for every later duration report, and the first
                    // periodic report falls 10 seconds after it.
                    TimeMetricFirstSent = System.DateTime.UtcNow;
                    TimeMetricSendNext = TimeMetricFirstSent.AddSeconds(10.0);

                    if (NetworkOverlayMetricsState == eNetworkOverlayMetricsState.Normal)
                    {
                        AnalyticsManager.OnConnectionDown(0, FirstUpdateAfterAppResumed);
                    }
                }
                else
                {
                    if (NetworkOverlayMetricsState == eNetworkOverlayMetricsState.Normal)
                    {
                        System.TimeSpan b = System.DateTime.UtcNow - TimeMetricFirstSent;
                        AnalyticsManager.OnConnectionUp((int)b.TotalSeconds);
                    }
                }
            }

            // Only the first check after OnApplicationFocus sees this flag, so only that outage
            // report is marked as following a resume.
            FirstUpdateAfterAppResumed = false;
        }

        // This runs only when the blanker's visibility disagrees with the overlay and no fade is
        // in progress. TurnOffScreenBlanker remembers that this class changed the blanker, so it
        // undoes only its own change.
        if (ScreenManager.ScreenBlanker != null && ScreenManager.ScreenBlanker.Visible != NetworkOverlayUI.gameObject.activeSelf && !ScreenManager.ScreenBlanker.IsFading)
        {
            if (NetworkOverlayUI.gameObject.activeSelf == true && EnableBlockingOverlay == true)
            {
                if (NavbarManager.Navbar != null && NavbarManager.Navbar.BackButton.isActiveAndEnabled && NavbarManager.Navbar.BackButton.interactable)
                {
                    ScreenManager.HighlightObject(NavbarManager.Navbar.BackButton.transform.parent.gameObject);
                }
                else
                {
                    ScreenManager.ScreenBlanker.FadeVisible(true);
                }

                TurnOffScreenBlanker = true;
            }
            else if (TurnOffScreenBlanker)
            {
                ScreenManager.UnHighlightObject();
                TurnOffScreenBlanker = false;
            }
        }

        if (NetworkOverlayUI.gameObject.activeSelf)
        {
            if (System.DateTime.UtcNow >= TimeMetricSendNext)
            {
                if (NetworkOverlayMetricsState == eNetworkOverlayMetricsState.Normal)
                {
                    AnalyticsManager.OnConnectionDown((int)(System.DateTime.UtcNow - TimeMetricFirstSent).TotalSeconds, false);
                }

                TimeMetricSendNext = System.DateTime.UtcNow.AddSeconds(10.0);
            }

            OverlayActiveTime += Time.deltaTime;

            // The floor of time times speed decides the flash. At speed 2, 10.3 s gives 20 (even,
            // so shown) and 10.6 s gives 21 (hidden), so the message toggles every half second
            // once SecsUntilMessage has passed. A speed of 0 keeps it on.
            bool shouldShowMessage = OverlayActiveTime >= NetworkOverlayUI.SecsUntilMessage && (NetworkOverlayUI.MessageFlashSpeed == 0 || ((int)(OverlayActiveTime * NetworkOverlayUI.MessageFlashSpeed) & 1) == 0);
            NetworkOverlayUI.Message.SetActive(shouldShowMessage || ForceMessageOn);
        }
        else
        {
            // Resetting here makes the message delay start over on the next outage.
            OverlayActiveTime = 0;
        }

        FixedUpdateCount++;
    }

    void OnApplicationFocus()
    {
        FirstUpdateAfterAppResumed = true;
    }
}
