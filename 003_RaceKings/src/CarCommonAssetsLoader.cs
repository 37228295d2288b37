/*
 * Loads the "CommonCarAssets" entry through the base bundle loader, runs FixMaterial on every
 * material it holds, then passes the assets to the caller's success callback; the failure callback
 * goes to the base loader unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CarCommonAssetsLoader : BundleLoader
{
    public CarCommonAssetsLoader()
    {
        // Always fails its assertion; construct with a name instead.
        Debug.Assert(false, "C# can get fucked");
    }

    public CarCommonAssetsLoader(string name) : base(name, null, false)
    {
    }

    public CarCommonAssetsLoader(string name, string hashOrUrl) : base(name, hashOrUrl, false)
    {
    }

    public void StartLoad(Action<CommonCarAssets> success, Action<string, string> failure)
    {
        StartLoad<CommonCarAssets>("CommonCarAssets",
            delegate(CommonCarAssets assets) { AssetsLoaded(assets, success); }, failure);
    }

    private void AssetsLoaded(CommonCarAssets assets, Action<CommonCarAssets> callback)
    {
        Info("Successfully loaded common car assets:");

        List<Material> materials = assets.Materials;
        for (int i = 0, len = materials.Count; i < len; i++)
        {
            FixMaterial(materials[i]);
        }

        callback(assets);
    }
}
