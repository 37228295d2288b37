using UnityEngine;
using UnityEngine.UI;

public static partial class RectTransformExtensions
{
	/// <summary>
	/// Add a layout group to a rect transform, pivoted and aligned.
	/// </summary>
	private static TGroup AddGroup<TGroup>( this RectTransform rect, Vector2 pivot, TextAnchor align ) where TGroup : HorizontalOrVerticalLayoutGroup
	{
		rect.pivot = pivot;
		var group = rect.AddComponent<TGroup>();
		group.childAlignment = align;
		return group;
	}
}
