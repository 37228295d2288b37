/*
 * Serializable record of one asset bundle: its name, byte size, hash and contained assets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// AssetBundle information
/// </summary>
[Serializable]
public class BundleInfo
{
    public string       Name;
    public int          Size;
    public string       Hash;
    public List<AssetInfo>   Assets;
}
