using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using Xunit;

public class CarBundleTests
{
    const string BuiltInJson = @"[
        {""Name"": ""cars/models/a"", ""Size"": 10, ""Hash"": ""a1"", ""Assets"": []},
        {""Name"": ""cars/models/b"", ""Size"": 20, ""Hash"": ""b1"", ""Assets"": []}]";

    const string LatestJson = @"[
        {""Name"": ""cars/models/a"", ""Size"": 11, ""Hash"": ""a2"", ""Assets"": []},
        {""Name"": ""cars/models/b"", ""Size"": 20, ""Hash"": ""b1"", ""Assets"": []},
        {""Name"": ""cars/liveries/c"", ""Size"": 30, ""Hash"": ""c1"", ""Assets"": []},
        {""Name"": ""strings/en"", ""Size"": 40, ""Hash"": ""d1"", ""Assets"": [{""Name"": ""en"", ""Type"": ""TextAsset""}]}]";

    static BundleManifest Manifest(string json)
    {
        return new BundleManifest(JsonMapper.ToObject<List<BundleInfo>>(json));
    }

    // A bundle manager with an empty on-device cache (its Awake sets up the manifest manager and the cache).
    static BundleManager NewBundleManager()
    {
        EngineLoop.Reset();
        if (Directory.Exists(BundleDownloadCache.CachePath))
            Directory.Delete(BundleDownloadCache.CachePath, true);
        return PersistentSingleton<BundleManager>.Create();
    }

    [Fact]
    public void DownloadStatesFindMissingAndUpdatedBundles()
    {
        BundleManager manager = NewBundleManager();
        manager.GetComponent<BundleDownloadCache>().AddToCache("d1");

        var states = new BundleDownloadStates();
        states.ProcessManifest(DataSource.BuiltIn, Manifest(BuiltInJson));
        Assert.True(states.ProcessManifest(DataSource.Fetched, Manifest(LatestJson), latest: true));

        Assert.Equal(4, states.Total);
        Assert.Equal(new[] { "c1" }, states.MissingBundles().Select(bundle => bundle.Hash));
        Assert.Equal(new[] { "a2" }, states.UpdatedBundles().Select(bundle => bundle.Hash));
        Assert.Equal("d1", states["strings/en"].CachedHash);
        Assert.Null(states["cars/models/nope"]);

        states.Downloaded(states.UpdatedBundles()[0]);
        Assert.Empty(states.UpdatedBundles());
        Assert.Equal("a2", states["cars/models/a"].CachedHash);
    }

    [Fact]
    public void MakeUrlAndBundlesStartingWith()
    {
        Assert.Equal("https://cdn.example/bundle", BundleManager.MakeUrl("https://cdn.example/bundle"));
        Assert.Equal("file://" + Path.GetFullPath("Bundles/manifest"), BundleManager.MakeUrl("Bundles/manifest"));

        BundleManager manager = NewBundleManager();
        var reference = new ManifestReference { Source = DataSource.BuiltIn, Hash = "m1" };
        reference.SetManifest(Manifest(LatestJson));
        manager.GetComponent<BundleManifestManager>().References.Add(reference);

        Assert.Equal(new[] { "cars/models/a", "cars/models/b" }, BundleManager.BundlesStartingWith("cars/models/"));
        Assert.Empty(BundleManager.BundlesStartingWith("tracks/"));
        Assert.Equal("strings/en", BundleManager.BundleForAsset("TextAsset", "en"));
        Assert.True(BundleManager.Exists("cars/liveries/c"));
    }

    // No bundle holds the common car assets: GetLoader takes its not-found branch and the load ends with no car.
    [Fact]
    public void CarWhoseBundleIsAbsentStopsAtTheNotFoundBranch()
    {
        BundleManager manager = NewBundleManager();
        var reference = new ManifestReference { Source = DataSource.BuiltIn, Hash = "m1" };
        reference.SetManifest(Manifest(BuiltInJson));
        manager.GetComponent<BundleManifestManager>().References.Add(reference);
        var errors = new List<string>();
        Application.LogCallback onLog = (message, stackTrace, type) => { if (type != LogType.Log) errors.Add(message); };
        Application.logMessageReceived += onLog;

        bool calledBack = false;
        CoroutineHelper.StartCoroutine(CarLoader.LoadCoroutine(CarLoader.eSlot.PhotoStudio, "red/car_a", false, car => calledBack = true));
        EngineLoop.Run(10, 1f / 30f);
        Application.logMessageReceived -= onLog;

        Assert.Equal("[AssetBundles] Load requested for unknown bundle \"cars/models/common_assets\"", errors[0]);
        Assert.True(calledBack);
    }

    // An empty variant id is refused at once, and the load still ends with no car.
    [Fact]
    public void CarWithEmptyVariantIdIsHandedBackAsNull()
    {
        EngineLoop.Reset();
        bool calledBack = false;
        CoroutineHelper.StartCoroutine(CarLoader.LoadCoroutine(CarLoader.eSlot.Opponent, "", false, car => calledBack = car == null));
        EngineLoop.Run(10, 1f / 30f);

        Assert.True(calledBack);
    }
}
