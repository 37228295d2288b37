using LitJson;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Asset bundles built together that should all be downloaded at once
/// </summary>
public class BundleManifest : ScriptableObject
{
    // Fields
    public List<BundleInfo>  Bundles;

    // Construction
    public BundleManifest(List<BundleInfo> bundles)
    {
        Bundles         = bundles;
    }
}

/// <summary>
/// A collection of information about the latest bundle manifest
/// </summary>
public class ManifestReference
{
    public DataSource               Source;
    public string                   Hash;
    public System.DateTime          Time;
    public BundleManifest           Manifest;
    public string                   Info;

    // Set the manifest
    public void SetManifest(BundleManifest manifest)
    {
        Manifest                    = manifest;
        // A null manifest leaves Info at its previous value.
        if (Manifest != null)
            Info                    = Manifest.Bundles.Count.Item("bundle");
    }
}
