using BytesConverter;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

[PersistSubPath("Bundle Manager")]
public class BundleManager : PersistentSingleton<BundleManager>
{
    // Constants
    public const string ManifestBundleName = "manifest";
    public const string Platform           = "Android";     // Must match AssetBundleBuilder.Platform
    public const string ManifestAssetName  = "Manifest_Android";

    // Types
    public enum eState
    {
        /// <summary>
        /// Declaration order matters: Initialised and CheckedLatestManifest compare states by
        /// ordinal, so new states must keep the startup sequence.
        /// </summary>
        None,
        LoadingLocalData,
        WaitingForLogin,
        FetchingLatestManifest,
        DownloadingBundles,
        UpToDate,
    }
    
    // Constants
    private const Topic LogTopic      = Topic.AssetBundles;

    // Class fields
    private static BundleManifestManager               ManifestManager;
    private static BundleDownloadStates                BundleStates;
    private static List<IEnumerator<YieldInstruction>> LoadRequests;
    private static BundleDownloadQueue                 DownloadQueue;
    private static BundleDownloadCache                 DownloadCache;
    private static Dictionary<string, BundleLoader>    Loaders;

    // Fields
    BundleUi Ui;

    // Class properties
    public static string BundleRoot      { get; private set; }
    public static string LocalManifestPath
    {
        get { return Path.Combine(BundleRoot, ManifestBundleName); }
    }
    /// <summary>
    /// True once local data has loaded and BundleStates has been built, whether or not login has
    /// happened yet.
    /// </summary>
    public static bool          Initialised            { get { return State >= eState.WaitingForLogin; } }
    /// <summary>
    /// True only in DownloadingBundles or UpToDate, after the latest manifest fetch has finished.
    /// </summary>
    public static bool          CheckedLatestManifest  { get { return State > eState.FetchingLatestManifest; } }
    public static eState        State                  { get; private set;         }
    /// <summary>
    /// These read DownloadQueue, which is only assigned in Awake.
    /// </summary>
    public static int           PendingDownloads       { get { return DownloadQueue.Pending;         } }
    public static float         CurrentDownloadProgress{ get { return DownloadQueue.CurrentProgress; } }
    public static float         OverallDownloadProgress{ get { return DownloadQueue.OverallProgress; } }

    // Construction/Destruction
    static BundleManager()
    {
        BundleRoot = GetBundleRoot();
    }

    private static string GetBundleRoot()
    {
        return Path.Combine(Application.streamingAssetsPath, "Bundles");
    }

    // Public class methods
    public static bool Exists(string bundleName)
    {
        Initialise(immediate: true);

        // If we know the bundle states, simple
        if (BundleStates != null)
            return BundleStates.Exists(bundleName);
    
        // Dig around ourselves in the latest manifest
        Warn("BundleManager.Exists() called for {0} before we've got the bundle states", bundleName.Quote());
        BundleManifest currentManifest = ManifestManager.LatestManifest();
        foreach (BundleInfo bundle in currentManifest.Bundles)
        {
            if (bundle.Name == bundleName)
                return true;
        }
        return false;
    }
    
    public static List<string> BundlesStartingWith(string prefix)
    {
        Initialise(immediate: true);

        List<string> bundleNames = new List<string>();

        // Dig around ourselves in the latest manifest
        BundleManifest manifest = ManifestManager.LatestManifest();
        foreach (BundleInfo bundle in manifest.Bundles)
        {
            string bundleName = bundle.Name;
            // Culture-sensitive and case-sensitive; an empty prefix matches every bundle, and a
            // null prefix throws.
            if (bundleName.StartsWith(prefix))
                bundleNames.Add(bundleName);
        }
        return bundleNames;
    }

    /// <summary>
    /// Obtains an enumeration of the names of the bundles built in to the client.
    /// </summary>
    public static IEnumerable<string> BuiltInBundleNames()
    {
        // Iterator method, so the built-in manifest is read when enumeration starts, not when this
        // is called.
        BundleManifest builtInManifest = ManifestManager.BuiltInManifest;
        foreach (BundleInfo knownBundle in builtInManifest.Bundles)
            yield return knownBundle.Name;
    }

    /// <summary>
    /// Makes the full URL for a bundle location.
    /// </summary>
    public static string MakeUrl(string bundleLocation)
    {
        // Construct URL for AssetBundle download.
        if (bundleLocation.IndexOf("://") < 0)
            return "file://" + Path.GetFullPath(bundleLocation);
        return bundleLocation;
    }

    public static BundleLoader GetLoader(string bundleName)
    {
        return GetLoader<BundleLoader>(bundleName);
    }

    /// <summary>
    /// Registers the request for a bundle loader.
    /// </summary>
    /// <remarks>The actual process of loading the bundle will be managed by the loader itself.</remarks>
    public static TLoader GetLoader<TLoader>(string bundleName)
        where TLoader : BundleLoader, new()
    {
        Initialise(immediate: true);

        // If we know about a cached version of the bundle, great
        string cachedHash = CachedBundleHash(bundleName);
        if (cachedHash != null)
        {
            Info("Loader for bundle {0} will use cached bundle {1}", bundleName.Quote(), cachedHash.Quote());
            // Requires TLoader to have a (string, string) constructor; new() does not guarantee
            // this, and a missing one only fails at run time.
            TLoader loader = (TLoader)Activator.CreateInstance(typeof(TLoader), bundleName, cachedHash);
            // Replaces any loader already registered under this name.
            Loaders[bundleName] = loader;
            return loader;
        }

        // Check if it's a built-in bundle
        BundleManifest builtInManifest = BundleManager.ManifestManager.BuiltInManifest;
        if (builtInManifest == null)
        {
            Error("No built-in manifest, so can't check for bundle {0}", bundleName.Quote());
            return null;
        }

        foreach (BundleInfo knownBundle in builtInManifest.Bundles)
        {
            // Created a reference to the defined on-device bundle
            if (knownBundle.Name == bundleName)
            {
                Info("Loader for bundle {0} will use built-in bundle (hash {1})", bundleName.Quote(), knownBundle.Hash);
                // Requires a constructor that takes only the bundle name.
                TLoader loader = (TLoader)Activator.CreateInstance(typeof(TLoader), bundleName);
                Loaders[bundleName] = loader;
                return loader;
            }
        }
        // Null for names in neither the cache nor the built-in manifest, so callers must check the
        // result.
        Error("Load requested for unknown bundle {0}", bundleName.Quote());
        return null;
    }

    /// <summary>
    /// Removes the loader for the specified bundle
    /// </summary>
    public static void RemoveLoader(string bundleName)
    {
        // Initialisation not guaranteed
        if (Loaders != null)
            Loaders.Remove(bundleName);
    }

    public static void AddLoad(IEnumerator<YieldInstruction> enumerator)
    {
        // Requests run one at a time, in the order added, once ProcessLoadRequests has started.
        LoadRequests.Add(enumerator);
    }

    /// <summary>
    /// Retrieves the URL for the specified bundle hash
    /// </summary>
    public static IEnumerator<YieldInstruction> GetBundleUrl(string hash, Action<string> callback)
    {
        GetDownloadableRequest request = new GetDownloadableRequest();
        // The bundle hash doubles as the downloadable's short code.
        request.SetShortCode(hash);

        // Make call to Receiver to get link to asset bundle.
        return request.AwaitResponse<GetDownloadableRequest, GetDownloadableResponse>(hash, response =>
        {
            // On error the callback gets an empty string, never null, so callers test for empty.
            callback(!response.HasErrors ? response.Url : string.Empty);
        });
    }

    /// <summary>
    /// Displays developer option information
    /// </summary>
    public static string DebugText()
    {
        return string.Format("BundleManager state: {0}; {1}", State, ManifestManager.DebugText());
    }

    // Class methods
    private static void Initialise(bool immediate)
    {
        Loaders = new Dictionary<string, BundleLoader>();

        // For now, we must be created on the device, it can't happen on-demand
        if (SingletonBehaviour<BundleManager>.Instance == null)
        {
            // The instance is still created after logging, so the caller can carry on.
            if (immediate)
                Error("Immediate BundleManager initialisation requested on device");
            PersistentSingleton<BundleManager>.Create();
        }
    }

    // Return the hash of the cached bundle, if at least one bundle with that name is cached
    private static string CachedBundleHash(string name)
    {
        if (BundleStates == null)
        {
            Info("Bundle states are not yet known - will loading built-in bundle(s)");
            // Returning null makes GetLoader fall back to the built-in bundle.
            return null;
        }

        // An unknown name yields null here, which also means a built-in fallback.
        BundleDownloadState state = BundleStates[name];
        if (state == null)
            return null;

        // We may have a cached bundle, but it may be out-of-date
        string cachedHash = state.CachedHash;
        BundleInfo latestBundle = state.Latest;
        // An out-of-date cached copy is still returned; the mismatch is only warned about.
        if (latestBundle != null && cachedHash != latestBundle.Hash)
            Warn("Newer version of {0} with hash {1} is available, but not downloaded", name.Quote(), latestBundle.Hash);
        return cachedHash;
    }

    public static bool IsCached(string hash)
    {
        return DownloadCache.IsCached(hash);
    }

    public static void StopDownloads()
    {
        DownloadQueue.Stop();
    }

    public static void NotifyQueueCount(Action<int> callback, string prefix = null)
    {
        DownloadQueue.NotifyCount(callback, prefix);
    }

    public static string BundleForAsset(string assetType, string assetName)
    {
        Initialise(immediate: true);
        return ManifestManager.BundleForAsset(assetType, assetName);
    }

    public static int BundleAssetIndex(string bundleName, string assetType, string assetName)
    {
        Initialise(immediate: true);
        return ManifestManager.BundleAssetIndex(bundleName, assetType, assetName);
    }

    public static List<AssetInfo> AssetListFromBundle(string bundleName)
    {
        Initialise(immediate: true);
        return ManifestManager.AssetListFromBundle(bundleName);
    }

    // MonoBehaviour methods
    void Awake()
    {
        // These must be assigned before Worker starts, since it and the static accessors use them
        // straight away.
        ManifestManager     = this.GetOrAddComponent<BundleManifestManager>();
        LoadRequests        = new List<IEnumerator<YieldInstruction>>();
        DownloadQueue       = this.GetOrAddComponent<BundleDownloadQueue>();
        DownloadCache       = this.GetOrAddComponent<BundleDownloadCache>();

        // Create our UI
        Ui                  = LoadChildPrefab<BundleUi>("BundleUi");
        Ui.name             = "Bundle UI";

        // Kick off our (manifest manager's) work
        StartCoroutine(Worker());
    }

    // Background worker method
    IEnumerator<YieldInstruction> Worker()
    {
        // Frame 0 is unique in how GameSparks behaves - wait until we're on the second frame
        while (Time.frameCount == 0)
            yield return null;

        // We'll start immediately by loading our on-device manifest
        SetState(eState.LoadingLocalData);
        // Local data must finish loading before the initial states can be read from it.
        yield return StartCoroutine(ManifestManager.LoadLocalData());

        // Get the initial states
        BundleStates = ManifestManager.GetBundleDownloadStates();

        // Start an asynchronous load-request-processing coroutine - the rest of our bundle
        // loading does not happen on the bundle manager's MonoBehaviour
        StartCoroutine(ProcessLoadRequests());

        // Now we'll wait for GameSparks to be connected
        // NOTE: this is basically a waste of time, as it's not actually going to help places that currently
        //       check if GameSparks is available.
        SetState(eState.WaitingForLogin);
        // Polled every frame with no timeout; startup stays in WaitingForLogin until connected.
        while (!NetworkManager.IsNrtConnected())
            yield return null;

        // Once we're connected to GameSparks we can download the latest manifest
        SetState(eState.FetchingLatestManifest);
            yield return StartCoroutine(ManifestManager.FetchLatestManifest());

        // Now we can queue any bundle downloads we might need to fetch
        QueueBundleDownloads();

        // ... and download anything we need
        if (PendingDownloads > 0)
        {            
            SetState(eState.DownloadingBundles);
            Ui.ShowProgress();
            // Not yielded, so the five-second debug timer below runs alongside the downloads;
            // DownloadBundles sets UpToDate itself.
            StartCoroutine(DownloadBundles());
        }
        else
        {
            Info("No bundles to download");
            SetState(eState.UpToDate);
        }

        // Display the debug message for a while
        yield return new WaitForSeconds(5);
        Ui.HideBundleDebug();
        // With downloads pending, the cache debug is instead hidden by DownloadBundles when they
        // finish.
        if (State == eState.UpToDate)
            Ui.HideCacheDebug();
    }

    private void QueueBundleDownloads()
    {
        // Get the states at this time
        BundleStates = ManifestManager.GetBundleDownloadStates();
        List<BundleInfo> missingBundles = BundleStates.MissingBundles();
        List<BundleInfo> updatedBundles = BundleStates.UpdatedBundles();

        Info("There is/are {0:N0} missing and {1:N0} updated bundle(s) of {2:N0} total",
            missingBundles.Count, updatedBundles.Count, BundleStates.Total);

        // Now create download tasks to handle each of these bundles
        foreach (BundleInfo bundle in missingBundles)
            AddToQueue(bundle);
        foreach (BundleInfo bundle in updatedBundles)
            AddToQueue(bundle);
        
        Info("Will download {0} with a total size of {1}", PendingDownloads.Item("bundle"), DownloadQueue.TotalBytes.Item("byte"));
    }

    // Downloads all bundles that need to be downloaded, sequentially
    private IEnumerator<YieldInstruction> DownloadBundles()
    {
        // Wait until the queue has finished downloading
        yield return StartCoroutine(DownloadQueue.DownloadBundles());

        // We now know everything we need to know about bundles
        SetState(eState.UpToDate);
        // Keeps the progress UI up for one second after completion.
        yield return new WaitForSeconds(1);
        Ui.HideProgress();
        Ui.HideCacheDebug();
    }

    private void AddToQueue(BundleInfo bundle)
    {
        string name = bundle.Name;
        // Only the current language's strings bundle is downloaded; others are skipped and stay
        // missing or out of date.
        if (name.StartsWith("strings/"))
        {
            if (name != Language.CurrentBundleName)
                return;

            // It's the current bundle, so prioritise it
            Info("Proritising download of bundle {0} ({1})", name.Quote(), bundle.Hash);
            // Set before queueing so waiters see the flag while the download is pending.
            Language.WaitingForDownload = true;
            QueueDownload(bundle, Language.FinishedDownload, true);
        }
        else
        {
            QueueDownload(bundle);
        }
    }

    // Adds a bundle to the download queue
    private void QueueDownload(BundleInfo bundle, Action<bool> finishCallback = null, bool prioritise = false)
    {
        BundleDownload download = new BundleDownload(bundle);
        // Subscribed before finishCallback, so states and cache are already updated when the
        // caller is notified.
        download.Finished += success =>
        {
            // Update the cache states
            if (success)
            {
                // A failed download leaves the states unchanged, so the bundle is still missing or
                // updated next time.
                BundleStates.Downloaded(bundle);
                DownloadCache.AddToCache(bundle.Hash);
            }
        };
        
        // Notify someone that the download has finished
        if (finishCallback != null)
            download.Finished += finishCallback;

        // Queue the download
        if (prioritise)
            DownloadQueue.Insert(0, download);
        else
            DownloadQueue.Add(download);
    }

    // A little coroutine to deal with any load requests
    private IEnumerator<YieldInstruction> ProcessLoadRequests()
    {
        // Wait while there are no load requests
        while (true)
        {
            // Polled once per frame while idle.
            if (LoadRequests.Count == 0)
            {
                yield return null;
                continue;
            }

            // Handled by ourselves
            IEnumerator<YieldInstruction> enumerator = LoadRequests.TakeFirst();
            // The next request does not start until this one has run to completion.
            yield return StartCoroutine(enumerator);
        }
    }

    // Sets ourselves to a certain state
    private void SetState(eState state)
    {
        State               = state;
    }

    // Logging
    static void Info(string format, params object[] args)
    {
    }

    static void Warn(string format, params object[] args)
    {
        Debug.LogWarning(LogTopic, format, args);
    }

    static void Error(string format, params object[] args)
    {
        Debug.LogError(LogTopic, format, args);
    }
}
