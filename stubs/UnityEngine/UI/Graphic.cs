// Stand-in for Unity's UnityEngine.UI.Graphic and MaskableGraphic (no Unity here): they hold colour and material and draw nothing; a mesh is only built (into a VertexHelper) when geometry is updated.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(CanvasRenderer)), RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] protected Material m_Material;
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;

		CanvasRenderer m_CanvasRenderer;

		public virtual Color color
		{
			get { return m_Color; }
			set
			{
				if (m_Color == value)
					return;
				m_Color = value;
				SetVerticesDirty();
			}
		}

		public virtual bool raycastTarget
		{
			get { return m_RaycastTarget; }
			set { m_RaycastTarget = value; }
		}

		// There are no shaders here, so there is no built-in default material to fall back on.
		public virtual Material material
		{
			get { return m_Material; }
			set
			{
				if (m_Material == value)
					return;
				m_Material = value;
				SetMaterialDirty();
			}
		}

		public virtual Material materialForRendering { get { return material; } }

		public RectTransform rectTransform { get { return transform as RectTransform; } }

		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

		public CanvasRenderer canvasRenderer
		{
			get
			{
				if (m_CanvasRenderer == null)
					m_CanvasRenderer = GetComponent<CanvasRenderer>();
				return m_CanvasRenderer;
			}
		}

		public virtual void SetAllDirty()
		{
			SetLayoutDirty();
			SetVerticesDirty();
			SetMaterialDirty();
		}

		// Nothing redraws or lays out again later, so marking dirty records nothing.
		public virtual void SetLayoutDirty() { }
		public virtual void SetVerticesDirty() { }
		public virtual void SetMaterialDirty() { }

		protected override void OnRectTransformDimensionsChange()
		{
			SetLayoutDirty();
			SetVerticesDirty();
		}

		protected virtual void UpdateGeometry()
		{
			using (VertexHelper vh = new VertexHelper())
			{
				OnPopulateMesh(vh);
			}
		}

		// A plain quad over the rectangle, as Unity's default graphic makes.
		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			Rect r = GetPixelAdjustedRect();
			Color32 c = color;
			vh.Clear();
			vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f), Vector2.zero, Vector3.back, new Vector4(1f, 0f, 0f, -1f));
			vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f), Vector2.zero, Vector3.back, new Vector4(1f, 0f, 0f, -1f));
			vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f), Vector2.zero, Vector3.back, new Vector4(1f, 0f, 0f, -1f));
			vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f), Vector2.zero, Vector3.back, new Vector4(1f, 0f, 0f, -1f));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}

		// No pixel grid to snap to: points and rectangles come back as they are.
		public Vector2 PixelAdjustPoint(Vector2 point)
		{
			return point;
		}

		public Rect GetPixelAdjustedRect()
		{
			return rectTransform != null ? rectTransform.rect : new Rect();
		}

		// Nothing animates the fade here: the renderer takes the target at once.
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			canvasRenderer.SetAlpha(alpha);
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}
}
