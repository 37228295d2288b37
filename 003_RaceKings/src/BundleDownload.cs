using System.Collections.Generic;
using UnityEngine;
using JetBrains.Annotations;

//  This class keeps track of all the bundles we know about, which we
//  don’t really keep track of anywhere else. For each bundle, it keeps
//  track of of what version we shipped with the game, what version is
//  currently in the cache, and what the latest version is.

public class BundleDownloadState
{
    // The hash of the bundle we got with the app, or null.
    public string           BuiltInHash;

    // The hash of what we've got in the cache, if anything.
    public string           CachedHash;

    // The latest bundle that we know about (if we've got a latest manifest).
    public BundleInfo       Latest;
}

// Keeps track of the state of up to three manifests:
//
// 1. The bundled-in manifest is first, if we can open it.
// 2. The on-device cache manifest is next, if it exists and is valid.
// 3. The latest manifest, from the server, replaces clean versions with latest versions.
public class BundleDownloadStates
{
    // State for each known bundle.
    Dictionary<string, BundleDownloadState>         State;

    // Bundles from Latest that are missing from the on-device cache.
    HashSet<string>                                 Missing;

    // Bundles from Latest that are out-of-date in the on-device cache.
    HashSet<string>                                 Updated;

    // Create an empty set of manifest states.
    public BundleDownloadStates()
    {
        // All three collections start empty, and ProcessManifest fills them.
        State = new Dictionary<string, BundleDownloadState>();
        Missing = new HashSet<string>();
        Updated = new HashSet<string>();
    }

    // The total number of known bundles.
    public int  Total => State.Count;

    // Get the download state for the specified bundle name.
    public BundleDownloadState this[string name]
    {
        get
        {
            // Unknown names give null rather than an exception, so callers must check the result.
            if (!Exists(name))
            {
                Warn("No download state for unknown bundle {0}", name.Quote());
                
                return null;
            }

            if (!State.ContainsKey(name))
            {
                Error("No download state for known bundle {0}", name.Quote());

                return null;
            }

            return State[name];
        }
    }

    // Whether the specified bundle name is known.
    public bool Exists(string name)
    {
        return State.ContainsKey(name);
    }

    // Take in the metadata for the builtin bundles (if any) with
    // their file hashes, the metadata for all the latest bundles,
    // with their file hashes, and things already in the cache. This
    // updates our state with which bundles are missing, out-of-date,
    // or up-to-date, and returns whether anything changed.
    public bool ProcessManifest(DataSource source, BundleManifest manifest, bool latest = false)
    {
        // Counts every state change, so the return value tells the caller whether this manifest
        // added anything.
        int n = 0;

        foreach (BundleInfo bundle in manifest.Bundles)
        {
            if (bundle == null)
            {
                Error("Null bundle in {0} manifest", source);

                continue;
            }

            string name = bundle.Name;
            string hash = bundle.Hash;
            BundleDownloadState state = null;

            // A known bundle was recorded by an earlier manifest. The assertions below require a
            // Latest entry from here on, so a non-latest manifest for a known bundle must be
            // processed after the latest one.
            if (State.TryGetValue(name, out state))
            {
                // We know this bundle, so we’ve been here before.
                // We’ll complain if you don’t provide a latest bundle.
                
                Debug.AssertNotEqual(source, DataSource.BuiltIn, "source");

                // Latest is set only once per bundle. A second latest manifest naming the same
                // bundle trips the assertion.
                if (latest)
                {
                    Debug.AssertEqual(state.Latest, null, "latest bundle");

                    n += 1;
                    
                    state.Latest = bundle;
                }

                Debug.AssertNotEqual(state.Latest, null, "latest bundle");

                // A bundle is skipped if something is already cached for it, or if its hash
                // matches the copy that shipped with the game.
                if ((state.CachedHash == null) && (hash != state.BuiltInHash))
                {
                    // The on-device cache doesn’t have a file recorded for
                    // this bundle, and the bundle version we’re considering
                    // isn’t what shipped with the game, so see if it’s
                    // already in the cache…
                    
                    if (BundleManager.IsCached(hash))
                    {
                        // Either it’s the latest, or at least it’s what was
                        // in the previously cached manifest. Either way,
                        // it’s up to date.

                        state.CachedHash = hash;
                        n += 1;

                        // If this isn’t a builtin bundle, we don’t have to
                        // download it.

                        if (state.BuiltInHash == null)
                            Missing.Remove(name);
                        
                        // A cached copy older than Latest still has to be fetched, so it goes into
                        // Updated.
                        if (hash != state.Latest.Hash)
                            Updated.Add(name);
                    }
                    else
                    {
                        // We know about the latest version, but it’s not
                        // cached, so remember this bundle needs to be
                        // downloaded. UpdatedBundles will return everything
                        // we need to download.
                        
                        Updated.Add(name);
                    }
                }
            }
            else
            {
                // Only the built-in manifest may create entries without a Latest. A duplicate name
                // within it reaches the known-bundle branch, which asserts against BuiltIn.
                if (source == DataSource.BuiltIn)
                {
                    // This is a bundled-in manifest, and we don’t know this
                    // bundle, so presumably it’s new in a more recent
                    // version of the app. Record it as originally built-in.

                    State[name] = new BundleDownloadState
                    {
                        BuiltInHash = hash
                    };

                    n += 1;
                }
                else if (latest)
                {
                    // We didn’t know this bundle, so this bundle is new in
                    // the latest initial manifest that we fetched from the
                    // server. See if the user has it in their cache.

                    var state2 = new BundleDownloadState { Latest = bundle };
                    state = state2;
                    n += 1;

                    // A new bundle counts as up to date only if its exact hash is already in the
                    // on-device cache.
                    if (BundleManager.IsCached(hash))
                    {
                        state.CachedHash = hash;
                        n += 1;
                    }
                    else
                    {
                        // Missing only ever receives names with no built-in hash.
                        Missing.Add(name);
                    }

                    // The entry is stored after the cache check, in the same call that may add it
                    // to Missing, so every name in Missing has a State entry.
                    State[name] = state;
                }
                else
                {
                    // The file already in the app’s cache contains a bundle
                    // that doesn’t ship with the game, and that’s not even
                    // in the latest list that we got from the server, so
                    // just ignore that, since there isn’t anything we can
                    // do about it.
                    
                    Error("Unknown bundle \"{0}\" found in non-buitin, non-latest manifest {1}", name, hash);
                }
            }
        }

        return n > 0;
    }

    // Returns the bundles in the latest manifest that need to be downloaded
    // (aren’t in the on-device manifest). This will contain all the bundles
    // from the latest manifest the first time it’s called for a given run.
    // It’s an error to call this without both an installed and latest manifest!
    public List<BundleInfo> MissingBundles()
    {
        // The order follows HashSet enumeration, not manifest order.
        return Latest(Missing);
    }

    // Returns the latest versions of the bundles that are out of date
    // in the on-device cache and need to be downloaded.
    public List<BundleInfo> UpdatedBundles()
    {
        return Latest(Updated);
    }

    // Let the manifest know a given bundle has been downloaded and cached,
    // so the next run doesn’t need to redownload it (assuming nothing even
    // newer has shown up in the meantime, in which case redownloading it
    // makes sense).
    public void Downloaded(BundleInfo bundle)
    {
        string name = bundle.Name;

        // Updated is checked before Missing, and only one of the two sets is cleared per call.
        if (Updated.Contains(name))
        {
            // Must have been out of date.

            Updated.Remove(name);
        }
        else if (Missing.Contains(name))
        {
			// Must not have even been in the app or on the device.

            Missing.Remove(name);
        }
        else
        {
            Error("Bundle \"{0}\" downloaded, but it's not missing or out of date", name);
        }

        // The Dictionary indexer throws KeyNotFoundException for a name never seen in any
        // manifest.
        BundleDownloadState state = State[name];

        // Recording the downloaded hash means a later ProcessManifest treats the bundle as cached.
        state.CachedHash = bundle.Hash;
    }

    // Given a set of bundle names, builds a list of bundles in the latest manifest.
    List<BundleInfo> Latest(HashSet<string> names)
    {
        var latest = new List<BundleInfo>();

        foreach (string name in names)
        {
            // Names reach Missing or Updated only alongside a State entry, so this lookup finds
            // one.
            BundleDownloadState state = State[name];

            latest.Add(state.Latest);
        }

        return latest;
    }

    // Log a warning to the Unity console.
    [StringFormatMethod("format")]
    static void Warn(string format, params object[] args)
    {
        Debug.LogWarning(Topic.BundleManager, format, args);
    }

    // Log an error to the Unity console.
    [StringFormatMethod("format")]
    static void Error(string format, params object[] args)
    {
        Debug.LogError(Topic.BundleManager, format, args);
    }
}
