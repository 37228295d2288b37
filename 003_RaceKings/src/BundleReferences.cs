/*
 * Serializable records of which fields in one asset point to another asset, collected in a
 * ScriptableObject stored under the asset name "references".
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AssetReference {

	public AssetInfo           SourceAsset;
	public List<string>        SourceField;
	public AssetInfo           TargetAsset;

	public override string ToString() {
		return string.Format("{0}: {1} → {2}", SourceAsset, SourceField.QuoteJoin(", "), TargetAsset);
	}
}

[Serializable]
public class BundleReferences : ScriptableObject {

	public const string AssetName = "references";

	// The asset references within our assets.
	public List<AssetReference> References;
}
