// Stand-in for Unity's UnityEngine.UI.LayoutGroup, HorizontalOrVerticalLayoutGroup, HorizontalLayoutGroup, VerticalLayoutGroup and GridLayoutGroup (no Unity here): their min and preferred sizes are worked out from the children as Unity does; children are not moved.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
	{
		[SerializeField] protected RectOffset m_Padding = new RectOffset();

		public RectOffset padding
		{
			get { return m_Padding; }
			set { m_Padding = value; }
		}

		[SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

		public TextAnchor childAlignment
		{
			get { return m_ChildAlignment; }
			set { m_ChildAlignment = value; }
		}

		protected RectTransform rectTransform { get { return transform as RectTransform; } }

		// The active children that take part in the layout.
		protected List<RectTransform> rectChildren
		{
			get
			{
				List<RectTransform> children = new List<RectTransform>();
				RectTransform rect = rectTransform;
				if (rect == null)
					return children;
				for (int i = 0; i < rect.childCount; i++)
				{
					RectTransform child = rect.GetChild(i) as RectTransform;
					if (child == null || !child.gameObject.activeInHierarchy)
						continue;
					ILayoutIgnorer ignorer = child.GetComponent<ILayoutIgnorer>();
					if (ignorer != null && ignorer.ignoreLayout)
						continue;
					children.Add(child);
				}
				return children;
			}
		}

		public virtual void CalculateLayoutInputHorizontal() { }
		public abstract void CalculateLayoutInputVertical();
		public abstract void SetLayoutHorizontal();
		public abstract void SetLayoutVertical();

		// Min and preferred size along an axis (0 horizontal, 1 vertical), padding included.
		protected abstract float GetSize(int axis, bool preferred);

		public virtual float minWidth { get { return GetSize(0, false); } }
		public virtual float preferredWidth { get { return GetSize(0, true); } }
		public virtual float minHeight { get { return GetSize(1, false); } }
		public virtual float preferredHeight { get { return GetSize(1, true); } }
		public virtual int layoutPriority { get { return 0; } }
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] protected float m_Spacing = 0f;

		public float spacing
		{
			get { return m_Spacing; }
			set { m_Spacing = value; }
		}

		protected abstract bool isVertical { get; }

		public override void CalculateLayoutInputVertical() { }
		public override void SetLayoutHorizontal() { }
		public override void SetLayoutVertical() { }

		// Along the group's axis the children's sizes and the spacing add up; across it the largest child counts.
		protected override float GetSize(int axis, bool preferred)
		{
			bool alongOtherAxis = (axis == 1) != isVertical;
			float size = 0f;
			List<RectTransform> children = rectChildren;
			foreach (RectTransform child in children)
			{
				float childSize = preferred ? LayoutUtility.GetPreferredSize(child, axis) : LayoutUtility.GetMinSize(child, axis);
				size = alongOtherAxis ? Mathf.Max(size, childSize) : size + childSize;
			}
			if (!alongOtherAxis && children.Count > 1)
				size += spacing * (children.Count - 1);
			return size + (axis == 0 ? padding.horizontal : padding.vertical);
		}
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		protected override bool isVertical { get { return false; } }
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		protected override bool isVertical { get { return true; } }
	}

	public class GridLayoutGroup : LayoutGroup
	{
		[SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);
		[SerializeField] protected Vector2 m_Spacing = Vector2.zero;

		public Vector2 cellSize
		{
			get { return m_CellSize; }
			set { m_CellSize = value; }
		}

		public Vector2 spacing
		{
			get { return m_Spacing; }
			set { m_Spacing = value; }
		}

		public override void CalculateLayoutInputVertical() { }
		public override void SetLayoutHorizontal() { }
		public override void SetLayoutVertical() { }

		// A flexible grid: as wide as a square arrangement would like (one column at least), as tall as the rows
		// needed when as many columns fit in the current width as will.
		protected override float GetSize(int axis, bool preferred)
		{
			int count = rectChildren.Count;
			if (axis == 0)
			{
				int columns = preferred ? Mathf.CeilToInt(Mathf.Sqrt(count)) : 1;
				return padding.horizontal + (cellSize.x + spacing.x) * columns - spacing.x;
			}
			float width = rectTransform != null ? rectTransform.rect.width : 0f;
			int fit = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
			int rows = Mathf.CeilToInt(count / (float)fit);
			return padding.vertical + (cellSize.y + spacing.y) * rows - spacing.y;
		}
	}
}
