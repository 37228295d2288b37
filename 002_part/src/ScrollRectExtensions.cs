/*
 * Moves a ScrollRect's content vertically to minus half the content's height.
 */
using UnityEngine;
using UnityEngine.UI;

public static class ScrollRectExtensions
{
	public static void ScrollToTop( this ScrollRect scrollRect )
	{
		var height = scrollRect.content.sizeDelta.y;
		// For example, a content height of 400 gives y = -200.
		var y = -(height / 2);
		y = y.Clamp( -height / 2, height / 2 );
		var p = scrollRect.content.anchoredPosition;
		p.y = y;
		scrollRect.content.anchoredPosition = p;
	}
}
