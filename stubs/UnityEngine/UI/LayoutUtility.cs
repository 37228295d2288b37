// Stand-in for Unity's UnityEngine.UI.LayoutUtility (no Unity here): a rectangle's min and preferred size from its layout elements, the highest priority one winning as in Unity.
namespace UnityEngine.UI
{
	public static class LayoutUtility
	{
		delegate float Property(ILayoutElement element);

		public static float GetMinSize(RectTransform rect, int axis)
		{
			return axis == 0 ? GetProperty(rect, e => e.minWidth, 0f) : GetProperty(rect, e => e.minHeight, 0f);
		}

		public static float GetPreferredSize(RectTransform rect, int axis)
		{
			return axis == 0
				? Mathf.Max(GetProperty(rect, e => e.minWidth, 0f), GetProperty(rect, e => e.preferredWidth, 0f))
				: Mathf.Max(GetProperty(rect, e => e.minHeight, 0f), GetProperty(rect, e => e.preferredHeight, 0f));
		}

		// Among the enabled elements, the highest layoutPriority with a value set (>= 0) decides; equal priorities take the largest.
		static float GetProperty(RectTransform rect, Property property, float defaultValue)
		{
			if (rect == null)
				return 0f;
			float result = defaultValue;
			int maxPriority = int.MinValue;
			foreach (ILayoutElement element in rect.GetComponents<ILayoutElement>())
			{
				Behaviour behaviour = element as Behaviour;
				if (behaviour != null && !behaviour.isActiveAndEnabled)
					continue;
				int priority = element.layoutPriority;
				if (priority < maxPriority)
					continue;
				float value = property(element);
				if (value < 0f)
					continue;
				if (priority > maxPriority)
				{
					result = value;
					maxPriority = priority;
				}
				else if (value > result)
				{
					result = value;
				}
			}
			return result;
		}
	}
}
