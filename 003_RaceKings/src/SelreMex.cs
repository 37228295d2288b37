/*
 * Routes the game's requests to show, cache or query interstitial, rewarded-video and banner ads
 * through per-kind priority lists of ad networks, and only the Fuse SDK branches act on them.
 * Every public entry point that takes a zone first updates a persistent current ad zone, so a zone
 * passed to one call carries over into later default-zone calls. A single showing flag and showing
 * zone block overlapping ads until the Fuse close event or HideBanner clears the flag. Fuse
 * preloads run one at a time: at most one zone is pending, other requests are marked queued, and
 * each availability response marks a zone cached and starts the next queued one. Completed
 * rewarded ads are logged and announced to listeners through the static events.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class SelreMex : HutchSingleton<SelreMex>
{
    #region INSPECTOR-EXPOSED MEMBERVAR FIELDS

    public static Action InterstitialClosed;
    /// <summary>
    /// Raised from VideoWatched with the reward item name and amount after a rewarded ad completes;
    /// the name may be empty, which VideoWatched also handles.
    /// </summary>
    public static Action<string, int> IncentivePerformed;
    /// <summary>
    /// Raised from VideoWatched right after IncentivePerformed, so listeners see the reward before
    /// the refresh.
    /// </summary>
    public static Action UpdateVideoDetails;
    public static Action VideoCacheStateChanged;
    /// <summary>
    /// Raised at the end of the Fuse close handler, after the showing flag is cleared and the
    /// closed zone's refill has been started or queued, so a listener can start another show at
    /// once.
    /// </summary>
    public static Action AdClosed;

    /// <summary>
    /// Zone -1 is the default zone; the Fuse zone arrays keep it in slot 0, ahead of the named
    /// zones.
    /// </summary>
    public const int k_nDefaultAdZone = -1;
    /// <summary>
    /// Sentinel -2: as a method argument it means keep the current zone, as the pending-preload
    /// zone it means no preload is in flight, and the zone helpers reject it as out of range.
    /// </summary>
    public const int k_nCurrentAdZone = -2;

	[System.Serializable]
	public class HutchMetroAdConfig
	{
		public double height;
		public double width;
		public bool isAutoRefreshEnabled;
		public RectOffset margins;

		public string adUnitId;
		public string applicationId;
		public HutchMetroAdHorizontalAlignment verticalAlignment;
		public HutchMetroAdHorizontalAlignment horizontalAlignment;
	}

	[System.Serializable]
	public enum HutchMetroAdHorizontalAlignment
	{
		Center,
		Left,
		Right,
		Stretch
	}

    /// <summary>
    /// Chooses whether the Fuse show methods demand the local cached flag for the current zone
    /// (OnlyIfCached) or skip that check (ShowUncached); the reward and offer checks apply either
    /// way.
    /// </summary>
    public enum AdShowOptions
    {
        OnlyIfCached = 0,
        ShowUncached = 1,
    }

    /// <summary>
    /// k_eNone fills empty slots in the priority list; ApplyLatestABTestData writes it wherever a
    /// network is removed or the array is padded.
    /// </summary>
    public enum EVideoAdNetwork
    {
        k_eNone = -1,
        k_eAdColony = 0,
        k_eSponsorPay,
        k_eSupersonic,
        k_eAppLovin,
        k_eFuse,
    }

    public enum EInterstitialAdNetwork
    {
        k_eNone = -1,
        k_eAdWhirl = 0,
        k_eChartBoost,
        k_eMoPub,
        k_eFuse,
        k_eHeyZap,
        k_eIAd,
        k_eAppLovin,
        k_eIddiction,
        k_eAdMob,
    }

    public enum EBannerAdNetwork
    {
        k_eNone = -1,
        k_eIAd,
        k_eAdMob,
        k_eAppLovin,
        k_eMicrosoft,
    }

    const string k_sVideoWatchedKey = "VideoWatched";

    /// <summary>
    /// Priority lists walked in index order, index 0 first. Set in the inspector, then rewritten
    /// and possibly grown by ApplyLatestABTestData.
    /// </summary>
    public EVideoAdNetwork[] VideoAdNetworkList = null;
    public EInterstitialAdNetwork[] InterstitialAdNetworkList = null;
    public EBannerAdNetwork[] BannerAdNetworkList = null;

    /// <summary>
    /// Shared by every show path: set before any network is tried, cleared again if none shows, and
    /// otherwise cleared by the Fuse close handler or HideBanner.
    /// </summary>
    bool m_bShowingAd = false;
    /// <summary>
    /// Zone used by every method whose nAdZone argument is k_nCurrentAdZone.
    /// </summary>
    int m_nCurrentAdZone = k_nDefaultAdZone;
    /// <summary>
    /// Zone of the most recently started show; the Fuse close handler marks this zone uncached and
    /// refills it. Starts at -2, which the zone helpers ignore.
    /// </summary>
    int m_nShowingAdZone = k_nCurrentAdZone;

    [Header( "AdColony" )]
    public bool m_bUseAdColony = false;

    public string   m_sAdColonyAppVersion   = "1.0";
    public string   m_sAdColonyAppID        = string.Empty;
    public string   m_sAdColonyZoneID       = string.Empty;
    public string   m_sAdColonyZone2ID      = string.Empty;
    public string   m_sAdColonyZone3ID      = string.Empty;
    public string   m_sAdColonyZone4ID      = string.Empty;

    public bool m_bUseAdMobBanners           = false;
    public bool m_bUseAdMobInterstitials     = false;

    [Header( "AdMob" )]
    public string k_sAdMobBannerAdUnitId        = string.Empty;
    public string k_sAdMobInterstitialAdUnitId  = string.Empty;

    [Header( "AdWhirl" )]
    public bool m_bUseAdWhirl = false;
    public string m_sAdWhirlAppID = string.Empty;

    [Header( "AppLovin" )]
    public bool     m_bUseAppLovin      = false;
    public string   m_sAppLovinKey      = string.Empty;

    bool            m_bAppLovinBannerLoaded        = false;
    bool            m_bAppLovinInterstitialLoaded  = false;
    bool            m_bAppLovinVideoLoaded         = false;

    [Header( "ChartBoost" )]
    public bool m_bUseChartBoost = false;
    public string m_sChartBoostAppID = string.Empty;
    public string m_sChartBoostAppSig = string.Empty;

    [Header("Fuse")]
    public bool m_bUseFuse = false;
    public bool m_bFuseLogging = false;
    public bool m_bFusePreCacheAllZones = false;
    public float m_fFusePreCacheDelay = 1f;
    /// <summary>
    /// Zone n (0-based) uses name n; FuseZoneName returns an empty string for the default zone -1.
    /// </summary>
    public string[] m_fuseZoneNames;
    public string[] m_fuseSandboxZoneNames;
    /// <summary>
    /// Indexed by zone+1 and one slot longer than m_fuseZoneNames, so zones -1 to n-1 fit;
    /// allocated in Awake_Fuse only when m_bUseFuse is set. Queued means a preload is wanted but
    /// had to wait.
    /// </summary>
    private bool[] m_isZoneQueued;
    /// <summary>
    /// Set when an availability response arrives for the zone's preload; cleared when an ad from
    /// that zone closes.
    /// </summary>
    private bool[] m_isZoneCached;
    /// <summary>
    /// Zone whose preload is in flight, or -2 when none; FuseCacheAd tests it with &gt;= -1 so the
    /// default zone -1 also counts as pending.
    /// </summary>
    private int m_pendingPreloadedZone = k_nCurrentAdZone;
    private const string k_sFuseDefaultZoneName = "";

    [Header( "HeyZap" )]
    public bool   m_bUseHeyZap          = false;
    public int    m_nHeyZapId           = 0;

    [Header( "Iddiction" )]
    public bool   m_bUseIddiction       = true;
    public string m_sIddictionAppHandle = string.Empty;
    public string m_sIddictionAppSecret = string.Empty;

    [Header( "Microsoft" )]
    public bool m_bUseMicrosoft = false;
	public HutchMetroAdConfig[] m_microsoftAdZones = null;

    [Header( "MoPub" )]
	public bool m_bUseMoPub = false;

	public string m_bMoPubITunesAppID = "YOUR_ITUNES_APP_ID";
	public string m_sMoPubAdUnitId = string.Empty;
	public string m_sMoPubAdUnitIdTablet = string.Empty;

    [Header( "MobileAppTracking" )]
    public bool m_bUseHasOffers = false;

    public string m_sHasOffersAdvertiserId = string.Empty;
    public string m_sHasOffersAdvertiserKey = string.Empty;

    [Header( "SponsorPay" )]
    public bool m_bUseSponsorPay = false;
    public bool m_bUseSponsorPayVideos = false;

    const string k_sSponsorPayCoinsReceived = "SponsorPayCoinsReceieved";

    public string m_sSponsorPayAppId          = string.Empty;
    public string m_sSponsorPaySecurityToken  = string.Empty;
    public string m_sSponsorPayCurrencyId     = string.Empty;
    public short  m_nDelayValue               = 0;

    [Header( "Supersonic" )]
    public bool m_bUseSupersonicVideos = false;
    public bool m_bUseSupersonicOfferwall = false;
    public string m_sSupersonicAppKey = string.Empty;
    public string m_sSupersonicRewardCurrency = string.Empty;
    public bool m_bSupersonicGetLocation = false;

    [Header( "iAd" )]
    public bool m_bUseIAdInterstitials = false;
    public bool m_bUseIAdBanners = false;

    public bool m_bLogAnalytics = true;

    public int m_nSupersonicAdZone = k_nDefaultAdZone;

    #endregion

    #region PROPERTIES
    
    /// <summary>
    /// Static view of the singleton instance's flag: true from the start of a show until the Fuse
    /// close handler or HideBanner clears it.
    /// </summary>
    public static bool IsShowingAd
    {
        get { return HutchSingleton<SelreMex>.Get.m_bShowingAd; }
    }

    /// <summary>
    /// Holds the zone the last show method started with, or -2 before any; ShowBanner updates it
    /// too.
    /// </summary>
    public static int ShowingAdZone
    {
        get { return HutchSingleton<SelreMex>.Get.m_nShowingAdZone; }
    }

    #endregion

    #region MONOBEHAVIOUR METHODS

    /// <summary>
    /// The lists are adjusted once from whatever test data already exists, then again on every
    /// later ABTestDataReceived; each pass edits the current lists, not the inspector originals, so
    /// placements accumulate.
    /// </summary>
    void Awake()
    {
        // When another script requests analytics, it might take awhile to get the results.
        // This function watches for those results and applies changes when they're received.
        ApplyLatestABTestData();
        HutchAnalytics.Get.ABTestDataReceived += ApplyLatestABTestData;
        // Allocates the Fuse zone arrays the zone helpers index into, and starts Fuse ads now or
        // once the Fuse analytics session begins.
        Awake_Fuse();
    }
    
    void Start()
    {

    }

    void OnDestroy()
    {
        // Detaches the session-start, availability and close handlers added at startup.
        OnDestroy_Fuse();
    }

    #endregion

    /// <summary>
    /// For each network of each kind, reads an integer test attribute named Kind.Name.Priority.
    /// Zero leaves the list alone; any other value first blanks every slot holding that network; a
    /// value p of 1 or more then puts it at index p-1, growing the array and padding with k_eNone.
    /// Example: [Fuse, None] with VideoAdNetwork.AppLovin.Priority = 4 becomes [Fuse, None, None,
    /// AppLovin]; a negative value only removes. Placement overwrites the slot's previous network,
    /// and later enum values win over earlier ones for the same index.
    /// </summary>
    public void ApplyLatestABTestData()
    {
        // rebuilds the priority queues with data received from server, if any
        foreach (EVideoAdNetwork va in Enum.GetValues( typeof( EVideoAdNetwork ) ) )
        {
            // Drops the three-character k_e prefix, so k_eFuse gives the key
            // VideoAdNetwork.Fuse.Priority; k_eNone is looked up as None as well.
            string networkName = va.ToString().Substring( 3 );
            int requestedPriority = HutchAnalytics.GetABTestAttributeInt( "VideoAdNetwork." + networkName + ".Priority" );
            if ( requestedPriority != 0 )
            {
                // remove from other priority spots
                for ( int ix = 0; ix < VideoAdNetworkList.Length; ix++ )
                {
                    if ( VideoAdNetworkList[ix] == va )
                    {
                        VideoAdNetworkList[ix] = EVideoAdNetwork.k_eNone;
                    }
                }
            }

            if ( requestedPriority >= 1 )
            {
                int requestedIndex = requestedPriority - 1;
                if ( requestedIndex >= VideoAdNetworkList.Length )
                {
                    // Grown to exactly requestedIndex+1; the copy stops before requestedIndex
                    // because that slot is assigned just after.
                    EVideoAdNetwork[] newNetworks = new EVideoAdNetwork[requestedIndex + 1];
                    for ( int ix = 0; ix < requestedIndex; ix++ )
                    {
                        newNetworks[ix] = ix < VideoAdNetworkList.Length ? VideoAdNetworkList[ix] : EVideoAdNetwork.k_eNone;
                    }
                    VideoAdNetworkList = newNetworks;
                }
                VideoAdNetworkList[requestedIndex] = va;
            }
        }
        
        // Same removal and placement rules as the video list, applied to the interstitial list.
        foreach ( EInterstitialAdNetwork ia in Enum.GetValues( typeof( EInterstitialAdNetwork ) ) )
        {
            string networkName = ia.ToString().Substring( 3 );
            int requestedPriority = HutchAnalytics.GetABTestAttributeInt( "InterstitialAdNetwork." + networkName + ".Priority" );
            if ( requestedPriority != 0 )
            {
                // remove from other priority spots
                for ( int ix = 0; ix < InterstitialAdNetworkList.Length; ix++ )
                {
                    if ( InterstitialAdNetworkList[ix] == ia )
                    {
                        InterstitialAdNetworkList[ix] = EInterstitialAdNetwork.k_eNone;
                    }
                }
            }

            if ( requestedPriority >= 1 )
            {
                int requestedIndex = requestedPriority - 1;
                if ( requestedIndex >= InterstitialAdNetworkList.Length )
                {
                    EInterstitialAdNetwork[] newNetworks = new EInterstitialAdNetwork[requestedIndex + 1];
                    for ( int ix = 0; ix < requestedIndex; ix++ )
                    {
                        newNetworks[ix] = ix < InterstitialAdNetworkList.Length ? InterstitialAdNetworkList[ix] : EInterstitialAdNetwork.k_eNone;
                    }
                    InterstitialAdNetworkList = newNetworks;
                }
                InterstitialAdNetworkList[requestedIndex] = ia;
            }
        }

        // Same rules again for the banner list.
        foreach ( EBannerAdNetwork ba in Enum.GetValues( typeof( EBannerAdNetwork ) ) )
        {
            string networkName = ba.ToString().Substring( 3 );
            int requestedPriority = HutchAnalytics.GetABTestAttributeInt( "BannerAdNetwork." + networkName + ".Priority" );
            if ( requestedPriority != 0 )
            {
                // remove from other priority spots
                for ( int ix = 0; ix < BannerAdNetworkList.Length; ix++ )
                {
                    if ( BannerAdNetworkList[ix] == ba )
                    {
                        BannerAdNetworkList[ix] = EBannerAdNetwork.k_eNone;
                    }
                }
            }

            if ( requestedPriority >= 1 )
            {
                int requestedIndex = requestedPriority - 1;
                if ( requestedIndex >= BannerAdNetworkList.Length )
                {
                    EBannerAdNetwork[] newNetworks = new EBannerAdNetwork[requestedIndex + 1];
                    for ( int ix = 0; ix < requestedIndex; ix++ )
                    {
                        newNetworks[ix] = ix < BannerAdNetworkList.Length ? BannerAdNetworkList[ix] : EBannerAdNetwork.k_eNone;
                    }
                    BannerAdNetworkList = newNetworks;
                }
                BannerAdNetworkList[requestedIndex] = ba;
            }
        }
    }

    /// <summary>
    /// Written by the public ad methods that take nAdZone, so it persists between calls:
    /// IsAdCached(2) followed by ShowAd() shows zone 2.
    /// </summary>
    public int CurrentAdZone
    {
        get { return m_nCurrentAdZone; }
        set { m_nCurrentAdZone = value; }
    }

    /// <summary>
    /// Handles a completed rewarded ad: when m_bLogAnalytics is set it logs the VideoWatched event,
    /// adding Reward and Quantity details only if a name exists, then raises IncentivePerformed and
    /// UpdateVideoDetails in that order and restarts the music.
    /// </summary>
    void VideoWatched( string sRewardName, int nQuantity )
    {
        if ( m_bLogAnalytics )
        {
            if ( string.IsNullOrEmpty( sRewardName ) )
            {
                HutchAnalytics.Log( k_sVideoWatchedKey );
            }
            else
            {
                Dictionary<string, string> info = new Dictionary<string, string>();
                info.Add( "Reward", sRewardName );
                info.Add( "Quantity", nQuantity.ToString() );
                HutchAnalytics.Log( k_sVideoWatchedKey, info );
            }
        }
        if ( IncentivePerformed != null )
        {
            IncentivePerformed.Invoke( sRewardName, nQuantity );
        }
        if ( UpdateVideoDetails != null )
        {
            UpdateVideoDetails.Invoke();
        }
        AudioManager.StartMusic();
    }
    
    
    #region ADINVENTORY METHODS
    /// <summary>
    /// Walks the video list in order and returns the first positive Fuse reward amount for the
    /// current zone. Only Fuse slots change the result: with none it returns -1, and when Fuse
    /// reports no reward or a non-positive amount the last such value is returned.
    /// </summary>
    public int VideoIncentiveAmount( int nAdZone = k_nCurrentAdZone )
    {
        int retVal = -1;
        // -2 keeps the current zone; any other value replaces it for this call and later ones. The
        // same line opens every zone-taking method below.
        CurrentAdZone = ( nAdZone == k_nCurrentAdZone ) ? CurrentAdZone : nAdZone;
        
        for ( int ix = 0; ix < VideoAdNetworkList.Length; ix++ )
        {
            
            if ( VideoAdNetworkList[ix] == EVideoAdNetwork.k_eFuse )
            {
                retVal = FuseGetVideoRewardAmount();
                if ( retVal > 0 ) 
                {
                    return retVal;
                }
            }
            else if ( VideoAdNetworkList[ix] == EVideoAdNetwork.k_eSponsorPay )
            {
            }            
            else if ( VideoAdNetworkList[ix] == EVideoAdNetwork.k_eSupersonic )
            {
            }
        }
        return retVal;
    }

    /// <summary>
    /// Same search as VideoIncentiveAmount but for the reward item name; empty when no Fuse slot
    /// yields a non-empty name.
    /// </summary>
    public string VideoIncentiveName( int nAdZone = k_nCurrentAdZone )
    {
        string retVal = string.Empty;
        CurrentAdZone = ( nAdZone == k_nCurrentAdZone ) ? CurrentAdZone : nAdZone;
        
        for ( int ix = 0; ix < VideoAdNetworkList.Length; ix++ )
        {
            
            if ( VideoAdNetworkList[ix] == EVideoAdNetwork.k_eFuse )
            {
                retVal = FuseVideoIncentiveName();
                if ( !string.IsNullOrEmpty( retVal ) ) 
                {
                    return retVal;
                }
            }
            else if ( VideoAdNetworkList[ix] == EVideoAdNetwork.k_eSponsorPay )
            {
                
            }
            else if ( VideoAdNetworkList[ix] == EVideoAdNetwork.k_eSupersonic )
            {
            }
        }
        return retVal;
    }
    
    /// <summary>
    /// Stubbed, partial just checks Fuse
    /// </summary>
    public bool IsIAPOfferAvailable( int nAdZone = k_nCurrentAdZone )
    {
        CurrentAdZone = ( nAdZone == k_nCurrentAdZone ) ? CurrentAdZone : nAdZone;
        // Ignores the network lists and asks Fuse for the current zone directly; false whenever
        // m_bUseFuse is off.
        return IsFuseIAPOfferAvailable();
    }

    /// <summary>
    /// Both calls run with default arguments, so they use the zone set on the line above. True
    /// needs a Fuse slot whose zone is flagged cached and a reward amount above zero.
    /// </summary>
    public bool IsVideoIncentiveAvailable( int nAdZone = k_nCurrentAdZone )
    {
        CurrentAdZone = ( nAdZone == k_nCurrentAdZone ) ? CurrentAdZone : nAdZone;
        return ( ( VideoIncentiveNetworkReady() != EVideoAdNetwork.k_eNone ) && ( VideoIncentiveAmount() > 0 ) );
    }

    /// <summary>
    /// Returns the first Fuse slot when the current zone is flagged cached by the availability
    /// handler, else k_eNone; it reads only local flags and does not ask the SDK.
    /// </summary>
    public EVideoAdNetwork VideoIncentiveNetworkReady( int nAdZone = k_nCurrentAdZone )
    {
        CurrentAdZone = ( nAdZone == k_nCurrentAdZone ) ? CurrentAdZone : nAdZone;

        for ( int ix = 0; ix < VideoAdNetworkList.Length; ix++ )
        {
            if ( VideoAdNetworkList[ix] == EVideoAdNetwork.k_eFuse )
            {
                if ( IsFuseAdCached() )
                {
                    return VideoAdNetworkList[ix];
                }
            }
            else if ( VideoAdNetworkList[ix] == EVideoAdNetwork.k_eSponsorPay )
            {
            }
            else if ( VideoAdNetworkList[ix] == EVideoAdNetwork.k_eSupersonic )
            {
            }
            else if ( VideoAdNetworkList[ix] == EVideoAdNetwork.k_eAppLovin )
            {
            }
        }
        return EVideoAdNetwork.k_eNone;
    }
    
    /// <summary>
    /// Refuses while any ad is showing or the list is null or empty. The flag and showing zone are
    /// set before trying networks so the close handler knows which zone to refill; if no network
    /// starts an ad, the flag is cleared again but the showing zone keeps the new value.
    /// </summary>
    public void ShowVideoIncentive( int nAdZone = k_nCurrentAdZone )
    {
        HutchCore.Log( "SelreMex: show incentivised video ad in zone " + nAdZone + ". Already showing ad=" + m_bShowingAd );
        if ( ( m_bShowingAd == true ) || ( VideoAdNetworkList == null ) || ( VideoAdNetworkList.Length == 0 ) )
            return;

        CurrentAdZone = ( nAdZone == k_nCurrentAdZone ) ? CurrentAdZone : nAdZone;
        m_bShowingAd = true;
        m_nShowingAdZone = CurrentAdZone;

        for ( int ix = 0; ix < VideoAdNetworkList.Length; ix++ )
        {
            if ( VideoAdNetworkList[ix] == EVideoAdNetwork.k_eFuse )
            {
                // ShowUncached skips the local cached check, but FuseShowRewardAd still requires
                // the SDK to report a reward for the zone.
                if ( FuseShowRewardAd( AdShowOptions.ShowUncached ) )
                {
                    return;
                }
            }
            else if ( VideoAdNetworkList[ix] == EVideoAdNetwork.k_eSponsorPay )
            {
            }
            else if ( VideoAdNetworkList[ix] == EVideoAdNetwork.k_eSupersonic )
            {
            }
            else if ( VideoAdNetworkList[ix] == EVideoAdNetwork.k_eAppLovin )
            {
            }
        }
        m_bShowingAd = false;
    }

    /// <summary>
    /// Requests a Fuse preload for the current zone per Fuse slot; a repeat call marks the pending
    /// zone queued, and the availability handler clears that mark when it flags the zone cached.
    /// </summary>
    public void CacheVideoIncentive( int nAdZone = k_nCurrentAdZone )
    {
        CurrentAdZone = ( nAdZone == k_nCurrentAdZone ) ? CurrentAdZone : nAdZone;

        for ( int ix = 0; ix < VideoAdNetworkList.Length; ix++ )
        {
            if ( VideoAdNetworkList[ix] == EVideoAdNetwork.k_eFuse )
            {
                FuseCacheAd();
            }
        }
    }
    #endregion

    #region ADMETHODS
    /// <summary>
    /// Same as CacheVideoIncentive but driven by the interstitial list.
    /// </summary>
    public void CacheAd( int nAdZone = k_nCurrentAdZone )
    {
        CurrentAdZone = ( nAdZone == k_nCurrentAdZone ) ? CurrentAdZone : nAdZone;

        for ( int ix = 0; ix < InterstitialAdNetworkList.Length; ix++ )
        {
            // FUSE
            if ( InterstitialAdNetworkList[ix] == EInterstitialAdNetwork.k_eFuse )
            {
                FuseCacheAd();
            }
        }
    }
    
    /// <summary>
    /// Same guard and flag handling as ShowVideoIncentive; the first Fuse slot that starts an ad
    /// ends the walk, and ShowUncached lets Fuse show before the zone's preload has reported in.
    /// </summary>
    public void ShowAd( int nAdZone = k_nCurrentAdZone )
    {
        HutchCore.Log( "SelreMex: show interstitial. Already showing ad=" + m_bShowingAd );
        if ( ( m_bShowingAd == true ) || ( InterstitialAdNetworkList == null ) || ( InterstitialAdNetworkList.Length == 0 ) )
            return;
        
        CurrentAdZone = ( nAdZone == k_nCurrentAdZone ) ? CurrentAdZone : nAdZone;
        m_bShowingAd = true;
        m_nShowingAdZone = CurrentAdZone;

        for ( int ix = 0; ix < InterstitialAdNetworkList.Length; ix++ )
        {
            if ( InterstitialAdNetworkList[ix] == EInterstitialAdNetwork.k_eHeyZap )
            {

            }

            // FUSE
            if ( InterstitialAdNetworkList[ix] == EInterstitialAdNetwork.k_eFuse )
            {
                if ( FuseShowAd( AdShowOptions.ShowUncached ) )
                {
                    return;
                }
            }
            else if ( InterstitialAdNetworkList[ix] == EInterstitialAdNetwork.k_eChartBoost )
            {
            }
            else if ( InterstitialAdNetworkList[ix] == EInterstitialAdNetwork.k_eMoPub )
            {
            }
            else if ( InterstitialAdNetworkList[ix] == EInterstitialAdNetwork.k_eIAd )
            {
            }
            else if ( InterstitialAdNetworkList[ix] == EInterstitialAdNetwork.k_eAppLovin )
            {
            }
            else if ( InterstitialAdNetworkList[ix] == EInterstitialAdNetwork.k_eIddiction )
            {
            }
            else if ( InterstitialAdNetworkList[ix] == EInterstitialAdNetwork.k_eAdMob )
            {
            }
        }
        m_bShowingAd = false;
    }

    /// <summary>
    /// True when AdNetworkCached finds a Fuse slot with the current zone flagged cached.
    /// </summary>
    public bool IsAdCached( int nAdZone = k_nCurrentAdZone )
    {
        CurrentAdZone = ( nAdZone == k_nCurrentAdZone ) ? CurrentAdZone : nAdZone;
        return ( AdNetworkCached() != EInterstitialAdNetwork.k_eNone );
    }

    /// <summary>
    /// Returns k_eFuse if the list holds it and the current zone is flagged cached, else k_eNone;
    /// only the flags kept by the availability and close handlers are read.
    /// </summary>
    public EInterstitialAdNetwork AdNetworkCached( int nAdZone = k_nCurrentAdZone )
    {
        CurrentAdZone = ( nAdZone == k_nCurrentAdZone ) ? CurrentAdZone : nAdZone;

        for ( int ix = 0; ix < InterstitialAdNetworkList.Length; ix++ )
        {
            // FUSE
            if ( InterstitialAdNetworkList[ix] == EInterstitialAdNetwork.k_eFuse )
            {
                if ( IsFuseAdCached() )
                {
                    return InterstitialAdNetworkList[ix];
                }
            }
            else if ( InterstitialAdNetworkList[ix] == EInterstitialAdNetwork.k_eChartBoost )
            {
            }
            else if ( InterstitialAdNetworkList[ix] == EInterstitialAdNetwork.k_eMoPub )
            {
            }
            else if ( InterstitialAdNetworkList[ix] == EInterstitialAdNetwork.k_eHeyZap )
            {
            }
            else if ( InterstitialAdNetworkList[ix] == EInterstitialAdNetwork.k_eIAd )
            {
            }
            else if ( InterstitialAdNetworkList[ix] == EInterstitialAdNetwork.k_eAppLovin )
            {
            }
            else if ( InterstitialAdNetworkList[ix] == EInterstitialAdNetwork.k_eIddiction )
            {
            }
            else if ( InterstitialAdNetworkList[ix] == EInterstitialAdNetwork.k_eAdMob )
            {
            }
        }
        return EInterstitialAdNetwork.k_eNone;
    }

    /// <summary>
    /// Sets and then clears the showing flag around the list walk and returns false on every path,
    /// but leaves CurrentAdZone and m_nShowingAdZone set to the requested zone.
    /// </summary>
    public bool ShowBanner( float fScreenHeight = 0, int nAdZone = k_nCurrentAdZone )
    {
        HutchCore.Log( "SelreMex: show banner " + fScreenHeight + " showingad=" + m_bShowingAd );
        if ( m_bShowingAd == true )
            return false;

        CurrentAdZone = ( nAdZone == k_nCurrentAdZone ) ? CurrentAdZone : nAdZone;
        m_bShowingAd = true;
        m_nShowingAdZone = CurrentAdZone;

        for ( int ix = 0; ix < BannerAdNetworkList.Length; ix++ )
        {
            if ( BannerAdNetworkList[ix] == EBannerAdNetwork.k_eAdMob )
            {
            }
            else if ( BannerAdNetworkList[ix] == EBannerAdNetwork.k_eAppLovin )
            {
            }
            else if ( BannerAdNetworkList[ix] == EBannerAdNetwork.k_eMicrosoft )
            {
            }
        }
        m_bShowingAd = false;
        return false;
    }

    /// <summary>
    /// Clears the shared showing flag whatever set it, so calling it during an interstitial or
    /// video lets another show start.
    /// </summary>
    public void HideBanner( int nAdZone = k_nCurrentAdZone  ) 
    {
        CurrentAdZone = ( nAdZone == k_nCurrentAdZone ) ? CurrentAdZone : nAdZone;
        m_bShowingAd = false;
    }

    public bool IsBannerCached( int nAdZone = k_nCurrentAdZone )
    {
        CurrentAdZone = ( nAdZone == k_nCurrentAdZone ) ? CurrentAdZone : nAdZone;
        return ( BannerNetworkCached() != EBannerAdNetwork.k_eNone );
    }

    /// <summary>
    /// None of the banner branches returns a network, so this yields k_eNone and IsBannerCached is
    /// false.
    /// </summary>
    public EBannerAdNetwork BannerNetworkCached( int nAdZone = k_nCurrentAdZone )
    {
        CurrentAdZone = ( nAdZone == k_nCurrentAdZone ) ? CurrentAdZone : nAdZone;

        for ( int ix = 0; ix < BannerAdNetworkList.Length; ix++ )
        {
            if ( BannerAdNetworkList[ix] == EBannerAdNetwork.k_eAdMob )
            {
            }
            else if ( BannerAdNetworkList[ix] == EBannerAdNetwork.k_eAppLovin )
            {
            }
            else if ( BannerAdNetworkList[ix] == EBannerAdNetwork.k_eMicrosoft )
            {
            }
        }
        return EBannerAdNetwork.k_eNone;
    }

    public void LaunchOfferWall( int nAdZone = k_nCurrentAdZone  ) 
    {
        CurrentAdZone = ( nAdZone == k_nCurrentAdZone ) ? CurrentAdZone : nAdZone;
    }

    /// <summary>
    /// Updates the current zone and reports no offer wall on every call.
    /// </summary>
    public bool OfferWallAvailable( int nAdZone = k_nCurrentAdZone  )
    {
        CurrentAdZone = ( nAdZone == k_nCurrentAdZone ) ? CurrentAdZone : nAdZone;
        return false;
    }

    public void RequestRewards( int nAdZone = k_nCurrentAdZone )
    {
        CurrentAdZone = ( nAdZone == k_nCurrentAdZone ) ? CurrentAdZone : nAdZone;
    }
    #endregion

    #region Fuse Methods
    public string[] FuseZoneNames { get { return m_fuseZoneNames; } }

    /// <summary>
    /// Maps a zone number to its inspector name; any index outside 0 to n-1, including the default
    /// zone -1, yields an empty string.
    /// </summary>
    public string FuseZoneName(int index)
    {
        if (index < 0 || index >= FuseZoneNames.Length)
        {
            return string.Empty;
        }
        else
        {
            return FuseZoneNames[index];
        }
    }

    /// <summary>
    /// The four zone helpers shift by one so zone -1 lands in slot 0. Example with three names:
    /// arrays of length 4 accept zones -1, 0, 1 and 2, while 3 and -2 are rejected. Out-of-range
    /// reads return false and writes are dropped.
    /// </summary>
    private bool IsZoneQueued(int nZone)
    {
        if (nZone < -1 || nZone >= m_isZoneQueued.Length-1)
        {
            return false;
        }
        
        return m_isZoneQueued[nZone+1];
    }

    private void SetZoneQueued(int nZone, bool status)
    {
        if (nZone < -1 || nZone >= m_isZoneQueued.Length-1)
        {
            return;
        }

        m_isZoneQueued[nZone+1] = status;
    }

    private bool IsZoneCached(int nZone)
    {
        if (nZone < -1 || nZone >= m_isZoneCached.Length-1)
        {
            return false; 
        }

        return m_isZoneCached[nZone+1];
    }

    private void SetZoneCached(int nZone, bool status)
    {
        if (nZone < -1 || nZone >= m_isZoneCached.Length-1)
        {
            return;
        }

        m_isZoneCached[nZone+1] = status;
    }

    /// <summary>
    /// Starts ads at once if the Fuse analytics session is already running; otherwise
    /// AnalyticsSessionStarted starts them when that session begins.
    /// </summary>
    private void Awake_Fuse()
    {
        if (m_bUseFuse == true)
        {
            // One extra slot for the default zone -1.
            m_isZoneQueued = new bool[FuseZoneNames.Length+1];
            m_isZoneCached = new bool[FuseZoneNames.Length+1];

            // Fuse should load once Analytics starts
            HutchAnalytics.SessionStarted += AnalyticsSessionStarted;

            if (HutchAnalytics.IsSessionStarted(HutchAnalytics.EAnalyticsProvider.k_eFuse))
            {
                StartCoroutine(FuseStartAds());
            } 
            else 
            {
                HutchCore.Log("SelreMex[Fuse]: waiting for Fuse session to start...");
            }
        }
    }

    private void OnDestroy_Fuse()
    {
        if (m_bUseFuse == true)
        {
            HutchAnalytics.SessionStarted -= AnalyticsSessionStarted;
            FuseSDK.AdAvailabilityResponse -= OnFuseAdAvailabilityResponse;
            FuseSDK.AdWillClose -= OnFuseAdWillClose;
        }
    }

    /* 
     * Methods to handle load/close logic
     */
    private void AnalyticsSessionStarted(HutchAnalytics.EAnalyticsProvider eProvider)
    {
        // Session starts from other analytics providers are ignored.
        if (eProvider == HutchAnalytics.EAnalyticsProvider.k_eFuse)
        {
            StartCoroutine(FuseStartAds());
        }
    }

    /// <summary>
    /// Hooks the SDK events, waits m_fFusePreCacheDelay seconds, then optionally precaches every
    /// named zone. Since one preload runs at a time, zones 0, 1 and 2 give one preload for zone 0
    /// and queued marks on 1 and 2, which later availability responses start in turn. The loop
    /// leaves CurrentAdZone at the last zone.
    /// </summary>
    private System.Collections.IEnumerator FuseStartAds()
    {
        if (m_bUseFuse == true)
        {
            FuseSDK.AdAvailabilityResponse += OnFuseAdAvailabilityResponse;
            FuseSDK.AdWillClose += OnFuseAdWillClose;
            FuseSDK.RewardedAdCompletedWithObject += OnFuseRewardAdCompleted;

            //wait for any of the Fuse managers to hit Start()
            yield return new WaitForSeconds(m_fFusePreCacheDelay);

            if (m_bFusePreCacheAllZones && (FuseZoneNames != null) && (FuseZoneNames.Length > 0))
            {
                for (int zone=0; zone<FuseZoneNames.Length; ++zone)
                {
                    CurrentAdZone = zone;
                    FuseCacheAd();
                }
            }
        }
    }

    /// <summary>
    /// Wraps  loading of Fuse ad  and flagging if Fuse  ad is cached for our current
    /// ad zone
    /// </summary>
    public void FuseCacheAd()
    {
        if (!m_bUseFuse)
        {
            return;
        }

        // Zones rejected by the helpers read as uncached here, and marking them queued does
        // nothing.
        if (!IsZoneCached(CurrentAdZone))  // we haven't yet cached for this ad zone
        {
            // >= -1 covers every real zone including the default zone; only -2 means no preload is
            // in flight.
            if (m_pendingPreloadedZone >= -1) // there is something else going on, let it finish
            {
                SetZoneQueued(CurrentAdZone, true); // remember we want to cache for this ad zone when we get a chance
            }
            else // nothing else is going on, we'll pre-cache now
            {
                // Only this branch calls the SDK to preload, so at most one preload is
                // outstanding.
                FuseSDK.PreloadAdForZoneID(FuseZoneName(CurrentAdZone));
                m_pendingPreloadedZone = CurrentAdZone;
            }
        }
        else if (m_bShowingAd && (m_nShowingAdZone == CurrentAdZone))
        {
            // The cached ad for this zone is the one on screen, so the wish to cache again is
            // recorded; the close handler also queues it.
            SetZoneQueued(CurrentAdZone, true); // remember we want to cache for this ad zone when we get a chance
        }
    }

    /// <summary>
    /// Returns whether the FuseSDK has determined that an Ad is cached and ready for us to show. 
    /// </summary>
    public bool IsFuseAdCached()
    {
        // Short-circuits before touching the zone arrays, which exist only when Fuse is on;
        // reflects only the local flags, not a fresh SDK query.
        bool adCached = m_bUseFuse && IsZoneCached(CurrentAdZone);
        return m_bUseFuse ? adCached : false;
    }

    /// <summary>
    /// Returns whether the FuseSDK has determined that it has a reward available for the user. 
    /// </summary>
    public bool IsFuseRewardAvailable()
    {
        // Asks the SDK for the current zone even when Fuse is disabled, then masks the answer to
        // false.
        bool rewardAvailable = FuseSDK.ZoneHasRewarded(FuseZoneName(CurrentAdZone));
        return m_bUseFuse ? rewardAvailable : false;
    }

    /// <summary>
    /// Returns whether the FuseSDK has determined that it has an IAP offer available for the user. 
    /// </summary>
    public bool IsFuseIAPOfferAvailable()
    {
        bool iapAvailable = FuseSDK.ZoneHasIAPOffer(FuseZoneName(CurrentAdZone));
        return m_bUseFuse ? iapAvailable : false;
    }

    /// <summary>
    /// Returns whether the FuseSDK has determined that it has a virtual currency offer available for the user.
    /// </summary>
    public bool IsFuseVirtualOfferAvailable()
    {
        bool vcAvailable = FuseSDK.ZoneHasVirtualGoodsOffer(FuseZoneName(CurrentAdZone));
        return m_bUseFuse ? vcAvailable : false;
    }

    /// <summary>
    /// Wraps Showing Fuse ad if, and only if, Fuse ad is cached for our current
    /// ad zone or adOptions specifies ShowUncached
    /// </summary>  
    public bool FuseShowAd(AdShowOptions adOptions = AdShowOptions.OnlyIfCached)
    {
        if (!m_bUseFuse)
        {
            return false;
        }

        // ShowUncached bypasses only this local cached check.
        if ((adOptions == AdShowOptions.OnlyIfCached) && !IsFuseAdCached())
        {
            return false;
        }

        FuseSDK.ShowAdForZoneID(FuseZoneName(CurrentAdZone),null);
        // The showing zone is not set here; ShowAd sets it before calling, and the close handler
        // refills that zone.
        m_bShowingAd = true;

        return true;
    }

    /// <summary>
    /// Wraps showing of the Fuse reward ad if, and only if, it is cached and reward avaialble
    /// for our current ad zone or adOptions specifies ShowUncached.  
    /// </summary>
    public bool FuseShowRewardAd(AdShowOptions adOptions = AdShowOptions.OnlyIfCached)
    {
        if (!m_bUseFuse)
        {
            return false;
        }

        // return false if cached is false or we fail to show
        if (((adOptions == AdShowOptions.OnlyIfCached) && !IsFuseAdCached()) ||
            !IsFuseRewardAvailable())
        {
            return false;
        }
        
        // Both options are sent as the string False (bool.ToString) under the SDK's pre-roll and
        // post-roll option keys.
        Dictionary<string, string> userData = new Dictionary<string, string>()
        {
            { FuseMisc.Constants.RewardedAdOptionKey_ShowPreRoll, false.ToString() },
            { FuseMisc.Constants.RewardedAdOptionKey_ShowPostRoll, false.ToString() }
        };
        
        FuseSDK.ShowAdForZoneID(FuseZoneName(CurrentAdZone), userData);
        // As in FuseShowAd, m_nShowingAdZone is set by ShowVideoIncentive, not here.
        m_bShowingAd = true;
        
        return true;
    }

    /// <summary>
    /// Wraps showing of the Fuse IAP offer if, and only if, it is cached and reward avaialble
    /// for our current ad zone or adOptions specifies ShowUncached.  
    /// </summary>
    public bool FuseShowIAPOffer(AdShowOptions adOptions = AdShowOptions.OnlyIfCached)
    {
        if (!m_bUseFuse)
        {
            return false;
        }

        // return false if cached is false or we fail to show.
        if (((adOptions == AdShowOptions.OnlyIfCached) && !IsFuseAdCached()) ||
            !IsFuseIAPOfferAvailable())
        {
            return false;
        }
        
        FuseSDK.ShowAdForZoneID(FuseZoneName(CurrentAdZone), null);
        m_bShowingAd = true;

        return true;
    }

    /// <summary>
    /// Wraps showing of the Fuse Virtual Currency Offer if, and only if, it is cached and reward avaialble
    /// for our current ad zone or adOptions specifies ShowUncached.  
    /// </summary>
    public bool FuseShowVirtualOffer(AdShowOptions adOptions = AdShowOptions.OnlyIfCached)
    {
        if (!m_bUseFuse)
        {
            return false;
        }

        // return false if cached is false or we fail to show.
        if (((adOptions == AdShowOptions.OnlyIfCached) && !IsFuseAdCached()) ||
            !IsFuseVirtualOfferAvailable())
        {
            return false;
        }
       
        FuseSDK.ShowAdForZoneID(FuseZoneName(CurrentAdZone), null);
        m_bShowingAd = true;

        return true;
    }

    /// <summary>
    /// Fuse event handler for ad becoming available. We watch for availability of 
    /// our current ad zone
    /// </summary>
    private void OnFuseAdAvailabilityResponse(bool available, FuseMisc.FuseError error)
    {
        // A successful or error-free response marks the pending zone cached and no longer queued;
        // with nothing pending (-2) the setters ignore it. On failure the zone stays uncached and,
        // if queued, the scan below retries it.
        if (available || (error == FuseMisc.FuseError.NONE))
        {
            SetZoneQueued(m_pendingPreloadedZone, false);
            SetZoneCached(m_pendingPreloadedZone, true);
        }

        // Cleared before the scan so FuseCacheAd sees no preload in flight and calls the SDK.
        m_pendingPreloadedZone = k_nCurrentAdZone;

        // Now, is there any queued up work for us. If there is, we'll queue the next item.
        for (int zone=-1; zone<FuseZoneNames.Length; ++zone)
        {
            // Scans from the default zone upward and starts only the first queued, uncached zone;
            // later ones wait for the next response.
            if (IsZoneQueued(zone) && !IsZoneCached(zone))
            {
                // Swapped and restored because FuseCacheAd works only on the current zone, and the
                // zone callers set must survive this callback.
                int tempCurrentAdZone = CurrentAdZone;
                CurrentAdZone = zone;
                FuseCacheAd();
                CurrentAdZone = tempCurrentAdZone;
                break;
            }
        }
    }
    
    /// <summary>
    /// Fuse event handler for when ad closes.
    /// </summary>
    private void OnFuseAdWillClose()
    {
        HutchCore.Log("SelreMex[Fuse] - Ad closing.");

        // The shown ad is used up, so its zone is marked uncached and queued for a refill.
        SetZoneCached(m_nShowingAdZone, false);
        SetZoneQueued(m_nShowingAdZone, true);
        // The following check preloads the zone at once only when no other preload is pending;
        // otherwise the queued mark lets the availability handler pick it up. For an out-of-range
        // showing zone such as -2 the queued check is false and nothing is cached.
        m_bShowingAd = false;

        // Tee up  loading of next ad, if needed
        if (IsZoneQueued(m_nShowingAdZone) && (m_pendingPreloadedZone == k_nCurrentAdZone))
        {
            // Swapped and restored for the same reason as in the availability handler.
            int tempCurrentAdZone = CurrentAdZone;
            CurrentAdZone = m_nShowingAdZone;
            FuseCacheAd();
            CurrentAdZone = tempCurrentAdZone;
        }

        // Raised last, once the flag and zone state are already updated.
        if (AdClosed != null)
        {
            AdClosed();
        }
    }

    /// <summary>
    /// Returns the SDK's reward amount for the current zone, or -1 when the zone has no reward or
    /// an SDK call throws; the exception is logged, not rethrown.
    /// </summary>
    public int FuseGetVideoRewardAmount()
    {
        HutchCore.Log(string.Format("SelreMex[Fuse]: Getting reward for zone {0} : 0x{1:x}", CurrentAdZone, FuseZoneName(CurrentAdZone)));
        
        try 
        {
            if (FuseSDK.ZoneHasRewarded(FuseZoneName(CurrentAdZone)))
            {
                FuseMisc.RewardedInfo currentReward = FuseSDK.GetRewardedInfoForZone(FuseZoneName(CurrentAdZone));
                int retVal = currentReward.RewardAmount;
                return retVal;
            }
        } 
        catch (Exception ex) {
            Debug.LogException(ex);
        }
        return -1;
    }

    /// <summary>
    /// Same lookup returning the reward item name, or an empty string when there is no reward or an
    /// SDK call throws.
    /// </summary>
    private string FuseVideoIncentiveName()
    {    
        HutchCore.Log(string.Format("SelreMex[Fuse]: Getting reward for zone {0} : 0x{1:x}", CurrentAdZone, FuseZoneName(CurrentAdZone)));
        
        try 
        {
            if (FuseSDK.ZoneHasRewarded(FuseZoneName(CurrentAdZone)))
            {
                FuseMisc.RewardedInfo currentReward = FuseSDK.GetRewardedInfoForZone(FuseZoneName(CurrentAdZone));
                string retVal = currentReward.RewardItem;
                return retVal;
            }
        } 
        catch (Exception ex) {
            Debug.LogException(ex);
        }
        return string.Empty;
    }

    /// <summary>
    /// Fuse event handler for when a reward is obtained.
    /// </summary>
    private void OnFuseRewardAdCompleted(FuseMisc.RewardedInfo reward)
    {
        // Forwards the SDK's reward item and amount to VideoWatched, which logs and notifies
        // listeners.
        VideoWatched( reward.RewardItem, reward.RewardAmount );
    }



    /// <summary>
    /// Outputs message to debug logs only if m_bFuseLogging is true
    /// </summary>
    [System.Diagnostics.Conditional("VERBOSE")]
    public static void DebugLogFuse(string format, params object [] parameters)
    {
        // The Conditional attribute drops calls, argument expressions included, from builds
        // without the VERBOSE symbol; where kept, output also needs m_bFuseLogging set on the
        // singleton.
        if (Get.m_bFuseLogging)
        {
            HutchCore.Log("SelreMex[Fuse]: " + string.Format(format,parameters));
        }
    }
    #endregion
}
