// Stand-in for Unity's UnityEngine.DrivenRectTransformTracker and DrivenTransformProperties (no Unity here): the editor's record of which RectTransform values a component drives; nothing to record at run time.
using System;

namespace UnityEngine
{
	[Flags]
	public enum DrivenTransformProperties
	{
		None = 0,
		AnchoredPositionX = 1 << 1,
		AnchoredPositionY = 1 << 2,
		AnchoredPositionZ = 1 << 3,
		SizeDeltaY = 1 << 13,
		AnchoredPosition3D = AnchoredPositionX | AnchoredPositionY | AnchoredPositionZ
	}

	public struct DrivenRectTransformTracker
	{
		public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
	}
}
