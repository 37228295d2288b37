// Stand-in for Unity's small engine enums (no Unity here): HideFlags, Space, SendMessageOptions, PrimitiveType.
using System;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		NotEditable = 8,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}

	public enum Space
	{
		World = 0,
		Self = 1
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0
	}

	public enum PrimitiveType
	{
		Quad = 5
	}
}
