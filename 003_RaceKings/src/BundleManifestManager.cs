/*
 * Keeps an ordered list of bundle manifest references and answers which bundle holds an asset by
 * searching from the newest reference to the oldest. LoadImmediate builds a manager synchronously
 * from the local manifest bundle. LoadLocalData does the same work as a coroutine: it loads the
 * built-in manifest, checks the manifest hashes saved in PlayerPrefs under numbered slots, prunes
 * stale or duplicate slots, and then loads each remaining cached manifest. FetchLatestManifest
 * runs afterwards, appends a Fetched reference, and saves PlayerPrefs if any slots changed.
 * Lookups use a non-built-in bundle only when BundleManager.IsCached accepts its hash.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class BundleManifestManager : MonoBehaviour {
	private const Topic LogTopic = Topic.BundleManager;

	/// <summary>
	/// Null while References is null or empty; otherwise whatever manifest the first reference
	/// holds.
	/// </summary>
	public  BundleManifest               BuiltInManifest {
		get { return References != null && References.Count > 0 ? References[0].Manifest : null; }
	}
	// Ordered from oldest to newest, with the built-in manifest at [0].
	public  List<ManifestReference>      References { get; private set; }

	/// <summary>
	/// Bundle version read at the start of LoadLocalData; a saved slot whose Version differs from
	/// it is discarded.
	/// </summary>
	private string CurrentVersion;
	/// <summary>
	/// PlayerPrefs slot to read or write next. Slots start at 1 because References[0] is the
	/// built-in manifest, and after LoadLocalData this points just past the last kept slot.
	/// </summary>
	private int    CacheIndex;
	/// <summary>
	/// Set when saved slots were rewritten or removed, so that FetchLatestManifest knows to call
	/// PlayerPrefs.Save.
	/// </summary>
	private bool   CacheChanged;
	private bool   ForceBuiltInBundles;


	/// <summary>
	/// Synchronous alternative to LoadLocalData: it reads the manifest asset straight from the
	/// local bundle file, hashes the file and takes its write time, and returns a hidden manager
	/// with one built-in reference. Throws if the bundle or the asset can't be loaded.
	/// </summary>
	public static BundleManifestManager LoadImmediate() {
		var path = BundleManager.LocalManifestPath;
		var bundle = AssetBundle.LoadFromFile(path);
		if (bundle == null) {
			throw Debug.Exception("Failed to load AssetBundle {0}", path.Quote());
		}
		var manifestPath = "Manifest_Android";
		var manifest = bundle.LoadAsset<BundleManifest>(manifestPath);
		if (manifest == null) {
			bundle.Unload(false);
			throw Debug.Exception("Asset {0} missing from bundle {1}", manifestPath.Quote(), path.Quote());
		}
		var hash = SHA1.GitBinaryFileHash(path);
		var time = new FileInfo(path).LastWriteTime;
		var go = new GameObject("BundleManifestManager") {
			hideFlags = HideFlags.DontSave | HideFlags.DontUnloadUnusedAsset | HideFlags.NotEditable | HideFlags.HideInHierarchy,
		};
		var bmm = go.AddComponent<BundleManifestManager>();
		// Awake is called directly so that References exists before AddReference runs; the null
		// check in Awake makes a second call harmless.
		bmm.Awake();
		bmm.AddReference(DataSource.BuiltIn, hash, time, manifest);
		// The manifest is loaded before this call, and Unload(false) keeps objects that are
		// already loaded, so the stored reference stays usable.
		bundle.Unload(false);
		return bmm;
	}


	void Awake() {
		// This function might run before or after LoadImmediate().
		if (References == null) {
			References = new List<ManifestReference>();
		}
	}

	/// <summary>
	/// Returns the newest non-null manifest. For example, with a loaded built-in manifest followed
	/// by a cached one that failed to load, the built-in manifest is returned.
	/// </summary>
	public BundleManifest LatestManifest() {
		for (int index = References.Count - 1; index >= 0; --index) {
			var manifest = References[index].Manifest;
			if (manifest != null) {
				return manifest;
			}
		}
		Error("No manifest found!");
		return null;
	}

	/// <summary>
	/// Must run before the lookups. The built-in manifest becomes References[0], and saved slots
	/// are then checked from 1 upwards until a slot has no hash.
	/// </summary>
	public IEnumerator<YieldInstruction> LoadLocalData() {
		yield return StartCoroutine(LoadBuiltInManifest());
		CacheIndex = 1;
		CacheChanged = false;
		CurrentVersion = HutchCore.GetBundleVersion();
		for (;;) {
			string hash;
			DateTime time;
			// A returned index no higher than the current one means slots were moved down, so the
			// prefs are marked changed and that slot is read again. For example, with slots 1 and
			// 2 where the bundle for slot 1 is not cached, slot 2 moves into 1, the call returns
			// 1, and the moved entry is checked on the next pass.
			var cacheIndex = CheckCachedManifestHash(CacheIndex, out hash, out time);
			if (cacheIndex == null) {
				break;
			}
			var oldIndex = CacheIndex;
			CacheIndex = cacheIndex.Value;
			if (CacheIndex <= oldIndex) {
				CacheChanged = true;
				continue;
			}
			AddReference(DataSource.Cached, hash: hash, time: time);
		}
		// Linear loading of the cached manifests.
		var count = References.Count;
		// Starts at 1 to skip the built-in reference. Each load finishes before the next one
		// starts, and a failure records its error in Info.
		for (var referenceIndex = 1; referenceIndex < count; ++referenceIndex) {
			var reference = References[referenceIndex];
			using (var loader = new BundleLoader("manifest", reference.Hash)) {
				// The callbacks capture the reference declared inside the loop, so each one
				// updates only its own entry.
				Action<BundleManifest> success = manifest => { reference.SetManifest(manifest); };
				Action<string, string> failure = (error, url) => { reference.Info = "ERROR: " + error; };
				var asset = "Manifest_Android";
				yield return StartCoroutine(loader.DoLoad(asset, success, failure));
			}
		}
		while (!Caching.ready) {
			yield return null;
		}
	}

	public IEnumerator<YieldInstruction> FetchLatestManifest() {

		string latestHash = null;
		var latestTime = default(DateTime);
		string latestError = null;
		latestError = "bundle downloads disabled";
		if (string.IsNullOrEmpty(latestError)) {

			// Find the hash of the last (i.e. latest) manifest we know about.  It is expected that the
			// reference added by LoadLocalData() will no longer be the last one in the list due to calls
			// to AddReference() made by the time we reach this code.  And in fact we might have more than
			// two - we can have a cached one *and* a fetched one remembered from an abortive prior run.
			var lastKnownHash = (string)null;
			for (var referenceIndex = References.Count - 1; referenceIndex >= 0; --referenceIndex) {
				var reference = References[referenceIndex];
				if (reference.Manifest != null) {
					lastKnownHash = reference.Hash;
					break;
				}
			}
			// When the hashes match, we don't need to download the latest manifest.
			if (References[0].Manifest != null && ForceBuiltInBundles) {
				// Delete any downloaded bundles and force fallback to using built-in ones.
				var referenceCount = References.Count;
				for (var referenceIndex = 1; referenceIndex < referenceCount; ++referenceIndex) {
					var reference = References[referenceIndex];
					if (reference.Manifest != null) {
						reference.Manifest = null;
						reference.Info = "force built-in";
					}
				}
				Info("Forcing use of local bundles - skipping download");
				AddReference(DataSource.Fetched, hash: latestHash, time: latestTime, info: "force built-in");
			} else if (latestHash == lastKnownHash) {
				Info("We already have the latest manifest - skipping download");
				AddReference(DataSource.Fetched, hash: latestHash, time: latestTime, info: "duplicate");
			} else {
				string url = null;
				yield return StartCoroutine(BundleManager.GetBundleUrl(latestHash, result => url = result));
				Info("URL for manifest with hash {0} is {1}", latestHash, url);
				using (var loader = new BundleLoader("manifest", url)) {
					Action<BundleManifest> success = manifest => {
						AddReference(DataSource.Fetched, hash: latestHash, time: latestTime, manifest: manifest);
					};
					Action<string, string> failure = (error, badUrl) => {
						var info = "ERROR: " + error;
						AddReference(DataSource.Fetched, hash: latestHash, info: info);
					};
					var asset = "Manifest_Android";
					yield return StartCoroutine(loader.DoLoad(asset, success, failure));
				}
				Info("Saving manifest hash {0} to index {1}", latestHash.Quote(), CacheIndex);
				PlayerPrefs.SetString(HashKey(CacheIndex),    latestHash);
				PlayerPrefs.SetString(TimeKey(CacheIndex),    latestTime.ToString("u", CultureInfo.InvariantCulture));
				PlayerPrefs.SetString(VersionKey(CacheIndex), CurrentVersion);
				CacheChanged = true;
			}
		} else {
			// A Fetched reference with no hash and no manifest carries the error text, and
			// DebugText then shows it.
			var info = "ERROR: " + latestError;
			AddReference(DataSource.Fetched, info: info);
		}
		// Saves changes made either here or by the pruning in LoadLocalData, then clears the flag
		// so a repeated call doesn't save again.
		if (CacheChanged) {
			PlayerPrefs.Save();
			CacheChanged = false;
		}
	}

	/// <summary>
	/// The built-in manifest is passed with countForCache false. Among the other references, only
	/// the newest loaded manifest is counted for the cache; for example, with built-in, cached and
	/// a fetched entry with no manifest, the cached one gets true.
	/// </summary>
	public BundleDownloadStates GetBundleDownloadStates() {
		var states = new BundleDownloadStates();
		states.ProcessManifest(DataSource.BuiltIn, BuiltInManifest, false);
		var countForCache = true;
		for (var index = References.Count - 1; index > 0; --index) {
			var reference = References[index];
			var manifest = reference.Manifest;
			if (manifest == null) {
				continue;
			}
			states.ProcessManifest(reference.Source, manifest, countForCache);
			countForCache = false;
		}
		return states;
	}

	/// <summary>
	/// Stops at the first bundle that holds the asset, searching newest first. Downloaded bundles
	/// count only when their hash is cached, while built-in ones always count. The result is turned
	/// into null if a newer cached copy of the same bundle lacks the asset.
	/// </summary>
	public string BundleForAsset(string assetType, string assetName) {
		for (int index = References.Count - 1; index >= 0; index--) {
			var reference = References[index];
			var manifest = reference.Manifest;
			if (manifest == null) {
				continue;
			}
			var fromBuiltIn = reference.Source == DataSource.BuiltIn;
			foreach (var bundle in manifest.Bundles) {
				if (!fromBuiltIn && !BundleManager.IsCached(bundle.Hash)) {
					continue;
				}
				foreach (var asset in bundle.Assets) {
					if (asset.Type == assetType && asset.Name == assetName) {
						return AssetInLatestDownloadedBundle(asset, bundle, index) ? bundle.Name : null;
					}
				}
			}
		}
		Warn("Asset <{0}> {1} not found in any bundle", assetType, assetName.Quote());
		return null;
	}

	/// <summary>
	/// Asset list of the newest usable bundle with this name, or null after logging an error.
	/// </summary>
	public List<AssetInfo> AssetListFromBundle(string bundleName) {
		var info = GetBundleInfo(bundleName);
		if (info == null) {
			Error("Failed to get info for bundle {0}", bundleName.Quote());
			return null;
		}
		return info.Assets;
	}

	/// <summary>
	/// Position of the asset in the Assets list of the bundle that GetBundleInfo picks; returns -1
	/// on any miss.
	/// </summary>
	public int BundleAssetIndex(string bundleName, string assetType, string assetName) {
		var info = GetBundleInfo(bundleName);
		if (info == null) {
			Error("Failed to get info for bundle {0}", bundleName.Quote());
			return -1;
		}
		var assets = info.Assets;
		var count = assets.Count;
		for (int index = 0; index < count; index++) {
			var asset = assets[index];
			if (asset.Type == assetType && asset.Name == assetName) {
				return index;
			}
		}
		Warn("Asset <{0}> {1} not found in bundle {2} ({3})", assetType, assetName.Quote(), bundleName.Quote(), info.Hash);
		return -1;
	}

	/// <summary>
	/// Checks only manifests newer than the one where the asset was found, and only cached bundles
	/// with the same name, and the first such bundle decides. For example, if the asset was found
	/// in reference 1 and reference 2 has that bundle cached without it, the method logs and
	/// returns false. If no such bundle exists, the older hit stands.
	/// </summary>
	private bool AssetInLatestDownloadedBundle(AssetInfo foundAsset, BundleInfo foundBundle, int foundReferenceIndex) {
		var foundBundleName = foundBundle.Name;
		for (var index = References.Count - 1; index > foundReferenceIndex; --index) {
			var reference = References[index];
			var manifest = reference.Manifest;
			if (manifest == null) {
				continue;
			}
			foreach (var bundle in manifest.Bundles) {
				if (bundle.Name != foundBundleName || !BundleManager.IsCached(bundle.Hash)) {
					continue;
				}
				foreach (var asset in bundle.Assets) {
					if (asset.Type == foundAsset.Type && asset.Name == foundAsset.Name) {
						return true;
					}
				}
				Error(
					"Asset <{0}> {1} was found in an old version of {2} ({3}), but not the latest downloaded one ({4})",
					foundAsset.Type, foundAsset.Name.Quote(),
					foundBundleName.Quote(),
					foundBundle.Hash, bundle.Hash
				);
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Within each manifest only the first bundle with the name counts. If that bundle is built-in
	/// or cached it is returned; otherwise the search moves on to the next older manifest.
	/// </summary>
	private BundleInfo GetBundleInfo(string bundleName) {
		for (int index = References.Count - 1; index >= 0; --index) {
			var reference = References[index];
			var manifest = reference.Manifest;
			if (manifest == null) {
				continue;
			}
			var fromBuiltIn = reference.Source == DataSource.BuiltIn;
			foreach (var bundleInfo in manifest.Bundles) {
				if (bundleInfo.Name != bundleName) {
					continue;
				}
				if (fromBuiltIn || BundleManager.IsCached(bundleInfo.Hash)) {
					return bundleInfo;
				}
				break;
			}
		}
		return null;
	}

	/// <summary>
	/// Prints a header line, then one line per reference from oldest to newest, with SKIP for
	/// references that have no manifest.
	/// </summary>
	public string DebugText() {
		var lines = new List<string>();
		var count = References.Count;
		lines.AddFormat("{0}:", count.Item("manifest reference"));
		foreach (var reference in References) {
			var manifest = reference.Manifest;
			var hash = reference.Hash ?? "<unknown hash>";
			var OK = manifest != null ? "OK" : "SKIP";
			lines.AddFormat("{0}: {1} - {2:u} - {3} - {4}", reference.Source, hash, reference.Time, OK, reference.Info);
		}
		return lines.Join("\n");
	}

	/// <summary>
	/// Appends to the end, so References stays ordered by when each reference was added.
	/// </summary>
	private void AddReference(DataSource source, string hash = null, DateTime time = new DateTime(), BundleManifest manifest = null, string info = null) {
		var reference = new ManifestReference {
		 	Source = source,
		 	Hash   = hash,
		 	Time   = time,
			Info   = info,
		};
		reference.SetManifest(manifest);
		References.Add(reference);
	}

	/// <summary>
	/// Adds a BuiltIn reference that holds the manifest on success, or an error text and no hash on
	/// failure. On a first run this makes the built-in entry References[0].
	/// </summary>
	private IEnumerator<YieldInstruction> LoadBuiltInManifest() {
		// Get basic info about the manifest bundle in the APK/IPA.
		using (var loader = new BundleLoader("manifest", BundleManager.LocalManifestPath)) {
			Action<BundleManifest> success = manifest => {
				AddReference(DataSource.BuiltIn, loader.GitHash(), BuildInfo.BundleManifestTimestamp, manifest);
			};
			Action<string, string> failure = (error, url) => {
				AddReference(DataSource.BuiltIn, info: "ERROR: " + error);
			};
			var asset = "Manifest_Android";

			// Wait for the bundle to be loaded.
			yield return StartCoroutine(loader.DoLoad(asset, success, failure));
		}
	}

	private IEnumerator<YieldInstruction> GetLatestManifestHash(Action<string, DateTime> success, Action<string> failure) {

		var builtInHash = References[0].Hash;

		var area  = "Android";
		var request = new GameSparks.Api.Requests.LogEventRequest()
#pragma warning disable 618
			.SetEventKey("BundleManifest")
#pragma warning restore 618
			.SetEventAttribute("platform", area)
			.SetEventAttribute("builtInHash", builtInHash)
		;
		return request.AwaitResponse(response => {
			if (response.HasErrors) {
				BadResponse(failure, "Response has error(s)");
				return;
			}
			var data = response.ScriptData;
			if (data == null) {
				BadResponse(failure, "No script data or error in response from server");
				return;
			}
			var key = "BuiltInHashIsKnown";
			if (!data.ContainsKey(key)) {
				BadResponse(failure, "Missing {0} key in response from server", key.Quote());
				return;
			}
			var builtInHashIsKnown = data.GetBoolean(key).Value;
			Info("Built-in manifest hash of {0} is {1} by the GameSparks server", builtInHash, builtInHashIsKnown ? "known" : "not known");
			Info("*WON'T* update bundles as DISABLE_BUNDLE_DOWNLOADS is defined");
			ForceBuiltInBundles = true;
			key = "ManifestHash";
			if (!data.ContainsKey(key)) {
				BadResponse(failure, "Missing {0} key in response from server", key.Quote());
				return;
			}
			var manifestHash = data.GetString(key);
			key = "CreationTime";
			if (!data.ContainsKey(key)) {
				BadResponse(failure, "Missing {0} key in response from server", key.Quote());
				return;
			}
			var creationTimeString = data.GetString(key);
			var creationTime = default(DateTime);
			if (!DateTime.TryParseExact(
				creationTimeString, "yyyy-MM-dd'T'HH:mm:ss.FFFFFF'Z'", CultureInfo.InvariantCulture, DateTimeStyles.None, out creationTime
			)) {
				BadResponse(failure, "Failed to parse DateTime from {0}", creationTimeString.Quote());
				return;
			}
			var bundleVersion = HutchCore.GetBundleVersion();
			var platformSubdir = "Android";
			Info("Latest bundle manifest for {0} {1} has hash {2} and was created at {3:u}",
				platformSubdir, bundleVersion, manifestHash, creationTime
			);
			success(manifestHash, creationTime);
		});
	}

	private void BadResponse(Action<string> callback, string format, params object[] args) {
		var info = StringExtensions.Args(format, args);
		callback(info);
		Warn("Failed to fetch manifest: {0}", info);
	}

	/// <summary>
	/// Checks the saved slot at index and returns which slot to read next. It returns null when the
	/// slot has no hash, index+1 when the slot is valid (with hash and time set), or index itself
	/// after a bad slot was removed and later slots moved down into it.
	/// </summary>
	private int? CheckCachedManifestHash(int index, out string hash, out DateTime time) {
		hash = null;
		time = default(DateTime);
		var hashKey = HashKey(index);
		if (!PlayerPrefs.HasKey(hashKey)) {
			return null;
		}
		hash = PlayerPrefs.GetString(hashKey);

		// A hash already held by an earlier reference, the built-in one included, marks a
		// duplicate. For example, if index 3 matches reference 1, slot 2 is forgotten twice, which
		// removes the old slots 2 and 3, References shrinks to two entries, and 2 is returned so
		// that the old slot 4 is read next.
		for (var previousIndex = 0; previousIndex < index; ++previousIndex) {
			var previousHash = References[previousIndex].Hash;
			if (hash == previousHash) {
				for (; index > previousIndex; --index) {
					ForgetManifestHash(previousIndex + 1, "hash at index {0} matching hash at index {1}", index, previousIndex);
					if (References.Count > previousIndex + 1) { // allow for LoadLocalData() being called twice
						References.RemoveAt(previousIndex + 1);
					}
				}
				return index + 1;
			}
		}

		// The time is stored in the "u" pattern, the same format FetchLatestManifest writes.
		var timeKey = TimeKey(index);
		var timeAsString = PlayerPrefs.GetString(timeKey);
		if (!DateTime.TryParseExact(
			timeAsString, "u", CultureInfo.InvariantCulture, DateTimeStyles.None, out time
		)) {
			ForgetManifestHash(index, "DateTime parse failure for {0}", timeAsString.Quote());
			return index;
		}
		var versionKey = VersionKey(index);
		var cacheVersion = PlayerPrefs.GetString(versionKey);
		if (cacheVersion != CurrentVersion) {
			ForgetManifestHash(index, "changed app version (was {0}, now {1})", ValueUtils.ToString(cacheVersion), ValueUtils.ToString(CurrentVersion));
			return index;
		}
		// A saved hash is kept only while BundleManager.IsCached still accepts it.
		if (!BundleManager.IsCached(hash)) {
			ForgetManifestHash(index, "missing cache file for {0}", hash);
			return index;
		}
		// Return the expected index for the next manifest (one higher), instead of returning 'index'
		// unchanged, in case there is a gap in the numbering due to duplicate hashes being remembered.
		return index + 1;
	}

	/// <summary>
	/// Removes the slot at index by copying each later slot down by one and deleting the last slot.
	/// For example, with slots 1 to 3, forgetting slot 1 copies 2 into 1 and 3 into 2, then deletes
	/// 3. Changes are not saved here.
	/// </summary>
	private void ForgetManifestHash(int index, string format, params object[] args) {
		var suffix = string.Format(format, args);
		Info("Will remove saved hash at index {0} due to {1}", index, suffix);

		// Remove the offending entry, bubbling up any subsequent entries if there are any.
		var thisHashKey    = HashKey(index);
		var thisTimeKey    = TimeKey(index);
		var thisVersionKey = VersionKey(index);
		for (;;) {
			var nextIndex   = index + 1;
			var nextHashKey = HashKey(nextIndex);
			var nextTimeKey = TimeKey(nextIndex);
			var nextVerKey  = VersionKey(nextIndex);
			if (PlayerPrefs.HasKey(nextHashKey)) {
				Info("Copying saved hash from index {0} to {1}", nextIndex, index);
				PlayerPrefs.SetString(thisHashKey,    PlayerPrefs.GetString(nextHashKey));
				PlayerPrefs.SetString(thisTimeKey,    PlayerPrefs.GetString(nextTimeKey));
				PlayerPrefs.SetString(thisVersionKey, PlayerPrefs.GetString(nextVerKey));
			} else {
				Info("Removing saved hash from index {0}", index);
				PlayerPrefs.DeleteKey(thisHashKey);
				PlayerPrefs.DeleteKey(thisTimeKey);
				PlayerPrefs.DeleteKey(thisVersionKey);
				break;
			}
			thisHashKey    = nextHashKey;
			thisTimeKey    = nextTimeKey;
			thisVersionKey = nextVerKey;
			index          = nextIndex;
		}
	}

	/// <summary>
	/// Builds PlayerPrefs keys such as "Manifest.2.Hash" for index 2.
	/// </summary>
	private string Key(string name, int index) {
		return string.Format("Manifest.{0}.{1}", index, name);
	}

	private string HashKey(int index) {
		return Key("Hash", index);
	}

	private string TimeKey(int index) {
		return Key("Time", index);
	}
	
	private string VersionKey(int index) {
		return Key("Version", index);
	}

	private static void Info(string format, params object[] args) {
	}

	private static void Warn(string format, params object[] args) {
		Debug.LogWarning(LogTopic, format, args);
	}

	private static void Error(string format, params object[] args) {
		Debug.LogError(LogTopic, format, args);
	}

}
