// Stand-in for Unity's UnityEngine.Canvas, CanvasGroup, CanvasRenderer and RenderMode (no Unity here): they hold the values set on them and draw nothing.
using System;

namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2
	}

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
		public float planeDistance { get; set; } = 100f;
		public bool overrideSorting { get; set; }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public float scaleFactor { get; set; } = 1f;

		public bool isRootCanvas
		{
			get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; }
		}

		// The screen rectangle an overlay canvas covers.
		public Rect pixelRect
		{
			get { return new Rect(0f, 0f, Screen.width, Screen.height); }
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}

	public sealed class CanvasRenderer : Component
	{
		float m_Alpha = 1f;
		Material[] m_Materials = new Material[0];

		public int materialCount
		{
			get { return m_Materials.Length; }
			set { Array.Resize(ref m_Materials, value); }
		}

		public Material GetMaterial(int index)
		{
			return m_Materials[index];
		}

		public float GetAlpha() { return m_Alpha; }
		public void SetAlpha(float alpha) { m_Alpha = alpha; }
	}
}
