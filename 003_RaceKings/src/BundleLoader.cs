using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using JetBrains.Annotations;

// Loads asset bundles on demand.

public class BundleLoader : IDisposable
{
    const Topic LogTopic = Topic.BundleManager;
    
    // Indent this much for new lines when logging.
    protected int       Depth = 0;

    // Whether to automatically dispose of the loader immediately
    // after the asset has been loaded.
    bool                AutoDispose;

    // The HTTP(S) fetcher / loader.
    WWW                 Loader;

    // The loaded bundle.
    AssetBundle         Bundle;

    // Not meant to be used; asserts.
    public BundleLoader()
    {
        Debug.Assert(false, "C# can get fucked");
    }

    // Load a bundle by name from the bundle root, without caching.
    public BundleLoader(string name)
        : this(name, null, true)
    {
    }

    // Load a bundle from the specified path on a CDN, using the hash
    // to deduplicate downloads and to populate the on-device cache.
    public BundleLoader(string name, string hashOrUrl)
        : this(name, hashOrUrl, true)
    {
    }

    // Load a bundle from the specified path on a CDN, using the hash
    // to deduplicate downloads and to populate the on-device cache.
    public BundleLoader(string name, string hashOrUrl, bool autoDispose)
    {
        Name = name;
        AutoDispose = autoDispose;

        // A null or empty hashOrUrl means an uncached fetch from BundleManager.BundleRoot.
        if (string.IsNullOrEmpty(hashOrUrl))
        {
            string nameWithoutExtension = Path.Combine(BundleManager.BundleRoot, name);
            string url = BundleManager.MakeUrl(nameWithoutExtension);
            
            Info("Fetching {0} without caching", url);

            Loader = new WWW(url);
        }
        else
        {
            // If we’re downloading the bundle listing from the bucket, we
            // have a full URL to fetch. If we’ve got a key, we’ll start with
            // a facetious URL ending with a path separator, so the URL and
            // bundle key evaluate to the correct URL for the bundle.

            string facetiousUrl = (hashOrUrl.IndexOf("://") >= 0) ? string.Empty : "http://what.ever/";
            string url = facetiousUrl + hashOrUrl;

            Info("Fetching {0} with caching", url);
            
            Loader = WWW.LoadFromCacheOrDownload(url, 0);
        }
    }

    // The name of this bundle.
    protected string    Name { get; private set; }

    // The amount of log indenting to use.
    string              Indent => new string(' ', Depth * 4);

    // Start loading the specified asset by name, before returning
    // information about it in the success callback.
    public void StartLoad<T>(string assetName, Action<T> success, Action<string, string> failure) where T : UnityEngine.Object
    {
        Info("Queuing load request for <{0}> \"{1}\" from {2}", TypeUtils.Name<T>(true), assetName, Loader.url);
        // The coroutine only runs once BundleManager picks it up, so nothing is loaded when this
        // returns.
        BundleManager.AddLoad(DoLoad<T>(assetName, success, failure));
    }
    
    // Start loading all assets of the specified type that are in this bundle,
    // before returning information about them in the success callback.
    public void StartLoadAll<T>(Action<T[]> success, Action<string, string> failure) where T : UnityEngine.Object
    {
        BundleManager.AddLoad(DoLoadAll<T>(success, failure));
    }

    // Load an asset by name and return information about it on success.
    public IEnumerator<YieldInstruction> DoLoad<T>(string assetName, Action<T> success, Action<string, string> failure) where T : UnityEngine.Object
    {
        // The AssetBundle is kept on the loader, so only the first load on a loader waits for the
        // fetch.
        if (Bundle == null)
        {
            for (;;)
            {
                // Polled once per frame until the fetch finishes. On false the failure callback
                // has already run.
                bool? result = LoadBundle(failure);

                if (result == null)
                    yield return null;
                else if (!result.Value)
                    yield break;
                else
                    break;
            }
        }

        // The type filter applies here, so a name that exists with a different type also gives a
        // null asset.
        AssetBundleRequest request = Bundle.LoadAssetAsync<T>(assetName);

        while (!request.isDone)
            yield return null;

        string type = TypeUtils.Name<T>(true);

        if (request.asset == null)
        {
            LoadFailed(failure, Loader.url, "Asset <{0}> {1} not found in bundle", type, assetName.Quote());
            yield break;
        }

        Info("Successfully loaded asset <{0}> {1} from bundle {2}", type, assetName.Quote(), Loader.url);

        // A throwing callback is recorded rather than propagated, so AutoDispose below still runs.
        try
        {
            success(request.asset as T);
        }
        catch (Exception exception)
        {
            CrashlyticsExtensions.RecordException(LogTopic, exception, "in bundle load success callback for {0}", Loader.url);
        }

        // The success callback runs before disposal, so it receives the asset while the bundle is
        // still loaded.
        if (AutoDispose)
        {
            Dispose();
        }

        // After auto-disposal Bundle is null, so LoadedAsset only runs for loaders that stay open.
        if (Bundle != null)
        {
            LoadedAsset(request.asset);
        }
    }

    // Load all the assets of the specified type from this bundle, and
    // return information about them on success.
    public IEnumerator<YieldInstruction> DoLoadAll<T>(Action<T[]> success, Action<string, string> failure) where T : UnityEngine.Object
    {
        if ((Bundle == null))
        {
            for (;;)
            {
                bool? result = LoadBundle(failure);

                if (result == null)
                    yield return null;
                else if (!result.Value)
                    yield break;
                else
                    break;
            }
        }

        AssetBundleRequest request = Bundle.LoadAllAssetsAsync<T>();

        while (!request.isDone)
            yield return null;

        if (request.allAssets == null)
        {
            LoadFailed(failure, Loader.url, "Failed to load all assets from bundle");
            yield break;
        }
                
        Info("Successfully loaded all {0} assets from bundle {1}", TypeUtils.Name<T>(true), Loader.url);
        
        success(Array.ConvertAll(request.allAssets, asset => asset as T));

        if (AutoDispose)
        {
            Dispose();
        }

        if (Bundle != null)
        {
            foreach (UnityEngine.Object asset in request.allAssets)
                LoadedAsset(asset);
        }
    }

    public string GitHash()
    {
        // Loader is nulled by Dispose, so this must be called before disposal.
        return SHA1.GitBytesHash(Loader.bytes);
    }

    // Unload the AssetBundle and fetcher, and remove it from the cache.
    public virtual void Dispose()
    {
        if (Bundle != null)
        {
            // Unload(false) leaves assets already loaded from the bundle alive, and only releases
            // the bundle itself.
            Bundle.Unload(false);
            Bundle = null;
        }

        if (Loader != null)
        {
            Info("Disposing of loader for {0}", Loader.url);

            Loader.Dispose();
            Loader = null;
        }

        // Remove ourselves, even in the event of weird errors.

        BundleManager.RemoveLoader(Name);
    }

    // Some extra work callback when we load a Drift shader.
    protected void FixMaterial(Material material)
    {
        if (material == null)
        {
            Warn("Got passed a null material");
            // This return comes before the Depth increment, so indenting stays balanced.
            return;
        }

        Shader shader = material.shader;
        string name = shader.name;
		Info("{0} references shader {1}:", material, shader);

        // Looks up the game's own shader by the bundled shader's name, so the material uses the
        // shader instance the game has.
        var other = Shader.Find(name);
        ++Depth;

        if (other == null)
        {
            Error("Can't find a game shader called {0}", name.Quote());
            material.shader = null;
        }
        else if (shader == other)
        {
            Info("Leaving as that's the game shader {0}", other);
        }
        else
        {
            // Assigning a shader can reset the render queue, so the queue is read first and
            // restored afterwards.
            int queue = material.renderQueue;
            Info("Updating to the game shader {0} (while keeping render queue as {1})", other, queue);
            material.shader = other;
            material.renderQueue = queue;
        }

        if (name == "Drift/Car Detail")
        {
            LogFloatEnum<BlendMode>(material, "_SrcColourBlend");
            LogFloatEnum<BlendMode>(material, "_DstColourBlend");
            LogFloatEnum<BlendMode>(material, "_SrcAlphaBlend");
            LogFloatEnum<BlendMode>(material, "_DstAlphaBlend");
            LogFloatBool(material, "_ZWrite");
        }

        // Must match the increment above, or later log lines keep the extra indent.
        --Depth;
    }

    // Log the value of a float parameter as if it were a boolean.
    bool LogFloatBool(Material material, string paramName)
    {
        bool value = material.FloatAsBool(paramName);
        
        Info("Value of {0} float parameter as bool is {1}", paramName.Quote(), value);
        
        return value;
    }

    // Log the value of a float parameter as if it were an enum of the specified type.
    TEnum LogFloatEnum<TEnum>(Material material, string paramName) where TEnum : struct
    {
        TEnum value = material.FloatAsEnum<TEnum>(paramName);
        
        // Unboxing through object to int only succeeds when TEnum's underlying type is int. Any
        // other underlying type throws InvalidCastException.
        Info("Value of {0} float parameter as {1} is {2} ({3})", paramName.Quote(), TypeUtils.Name(typeof(TEnum), true), value, (int)(object)value);

        return value;
    }

    // If we got the bundle, return true so its assets can be loaded.
    // If we didn’t, invoke the failure callback and return.
    // Returning null signals the bundle hasn’t been loaded, but there’s no error yet.
    // Returning true signals we’re ready to load the assets.
    // Returning false signals we returned an error to the caller.
    bool? LoadBundle(Action<string, string> failure)
    {
        // Null means still fetching with no error. Callers yield a frame and call again.
        if (!Loader.isDone && (Loader.error == null))
        {
            return null;
        }

        string error = Loader.error;

        if (error != null)
        {
            LoadFailed(failure, Loader.url, error);
            return false;
        }

        Info("Finished fetching {0}", Loader.url);

        Bundle = Loader.assetBundle;

        // The fetch succeeded, but the downloaded data did not contain an AssetBundle.
        if (Bundle == null)
        {
            LoadFailed(failure, Loader.url, "Loaded file doesn't contain an AssetBundle");
            return false;
        }

        string[] assetNames = Bundle.GetAllAssetNames();
        Info("Bundle {0} contains {1}:\n  • {2}", Loader.url, assetNames.Length.Item("asset"), assetNames.QuoteJoin("\n  • "));

        return true;
    }

    // Called for each asset loaded from the bundle; does nothing at present.
    void LoadedAsset(UnityEngine.Object asset)
    {
    }

    // Report something went wrong with loading.
    void LoadFailed(Action<string, string> handler, string url, string format, params object[] args)
    {
        string what = string.Format(format, args);
        Warn("{0} while fetching from:\n{1}", what, url);
        // The handler is invoked with no null check, so callers must supply one.
        handler(what, url);

        // A failed auto-disposing loader also unloads, and BundleManager.RemoveLoader is called
        // for its name.
        if (AutoDispose)
        {
            Dispose();
        }
    }

    // Informational logging, currently disabled.
    [StringFormatMethod("format")]
    protected void Info(string format, params object[] args)
    {
    }

    // Informational logging, currently disabled.
    [StringFormatMethod("format")]
    protected void Info(UnityEngine.Object context, string format, params object[] args)
    {
    }

    // Log a warning to the Unity console.
    [StringFormatMethod("format")]
    protected void Warn(string format, params object[] args)
    {
        Debug.LogWarning(LogTopic, format, args);
    }

    // Log a warning to the Unity console.
    [StringFormatMethod("format")]
    protected void Warn(UnityEngine.Object context, string format, params object[] args)
    {
        Debug.LogWarning(LogTopic, context, format, args);
    }

    // Log an error to the Unity console.
    [StringFormatMethod("format")]
    protected void Error(string format, params object[] args)
    {
        Debug.LogError(LogTopic, format, args);
    }

    // Log an error to the Unity console.
    [StringFormatMethod("format")]
    protected void Error(UnityEngine.Object context, string format, params object[] args)
    {
        Debug.LogError(LogTopic, context, format, args);
    }
}
