// Stand-in for Unity's UnityEngine.UI.LayoutRebuilder (no Unity here): an immediate rebuild runs the layout calls on the rectangle's tree as Unity does; there is no later canvas update to mark anything for.
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
			if (layoutRoot == null)
				return;
			List<RectTransform> rects = new List<RectTransform>();
			Collect(layoutRoot, rects);
			// Sizes are gathered from the leaves up, then set from the root down; horizontally first.
			for (int i = rects.Count - 1; i >= 0; i--)
				foreach (ILayoutElement element in rects[i].GetComponents<ILayoutElement>())
					element.CalculateLayoutInputHorizontal();
			foreach (RectTransform rect in rects)
				foreach (ILayoutController controller in rect.GetComponents<ILayoutController>())
					controller.SetLayoutHorizontal();
			for (int i = rects.Count - 1; i >= 0; i--)
				foreach (ILayoutElement element in rects[i].GetComponents<ILayoutElement>())
					element.CalculateLayoutInputVertical();
			foreach (RectTransform rect in rects)
				foreach (ILayoutController controller in rect.GetComponents<ILayoutController>())
					controller.SetLayoutVertical();
		}

		public static void MarkLayoutForRebuild(RectTransform rect)
		{
		}

		static void Collect(RectTransform rect, List<RectTransform> rects)
		{
			if (!rect.gameObject.activeInHierarchy)
				return;
			rects.Add(rect);
			for (int i = 0; i < rect.childCount; i++)
			{
				RectTransform child = rect.GetChild(i) as RectTransform;
				if (child != null)
					Collect(child, rects);
			}
		}
	}
}
