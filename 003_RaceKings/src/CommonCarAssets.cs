using UnityEngine;

/// <summary>
/// Car common assets.
/// </summary>
public class CommonCarAssets : ScriptableObject {
	/// <summary>
	/// Bundle paths are built from this prefix, so BundleName is "cars/models/common_assets".
	/// </summary>
	public const string ModelBundlePrefix = "cars/models/";
	public const string BundleName = ModelBundlePrefix+"common_assets";
	public const string AssetName = "CommonCarAssets";
	
	public System.Collections.Generic.List<Material> Materials;
	public System.Collections.Generic.List<Texture2D> Textures;

	/// <summary>
	/// Find a material asset with the same name as the designated one.
	/// </summary>
	/// <returns>Material asset associated with the name.</returns>
	/// <param name="name">Name of the material asset to find, without extension</param>
	public Material Material(string name)
	{
		// Linear scan that returns the first exact, case-sensitive name match. A null Materials
		// list throws here rather than logging.
		foreach(Material mat in Materials)
			if(mat.name == name) return mat;
			 
		// A missing name is logged as an error and the caller gets null, so callers must handle
		// null.
		Debug.LogErrorFormat(Topic.AssetLoading, "No material named {0} found in common car assets", name.Quote());
		 
		 return null;
	}
	
	/// <summary>
	/// Find a texture asset with the same name as the designated one.
	/// </summary>
	/// <returns>Texture asset associated with the name</returns>
	/// <param name="name">Name of the texture to find, without extension</param>
	public Texture2D Texture(string name)
	{
		// Same lookup rules as Material: the first exact match wins, and a miss logs an error and
		// returns null.
		foreach(Texture2D texture in Textures)
			if(texture.name == name) return texture;

		Debug.LogErrorFormat(Topic.AssetLoading, "No texture named {0} found in common car assets", name.Quote());
		
		return null;
	}
}
