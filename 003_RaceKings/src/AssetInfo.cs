using System;

// An asset in a bundle, as listed in the bundle manifest.
[Serializable]
public class AssetInfo
{
	public string Name;
	public string Type;

	public override string ToString()
	{
		return string.Format("<{0}> {1}", Type, Name.Quote());
	}
}
