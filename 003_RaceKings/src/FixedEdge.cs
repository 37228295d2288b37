/*
 * Splits a RectTransform into an edge strip and a main area by setting their anchors, so the strip
 * keeps a fixed ratio of EdgeLength to EdgeBreadth against the parent's current shape. It runs in
 * edit mode too. Update recomputes only when the measured size changes, and then the two setters
 * place each section against the chosen Edge.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FixedEdge : MonoBehaviour
{
	public enum eEdge
	{
		Top,
		Right,
		Bottom,
		Left,
	}

	[SerializeField] eEdge Edge;
	[SerializeField] int EdgeLength;
	[SerializeField] int EdgeBreadth;
	[SerializeField] RectTransform EdgeSection;
	[SerializeField] RectTransform MainSection;

	float LastWidth;
	float LastHeight;

	void Update ()
	{
		RectTransform rt = transform as RectTransform;

		// Only recalculate the layout when the size has changed
		float width = rt.offsetMax.x - rt.offsetMin.x;
		float height = rt.offsetMax.y - rt.offsetMin.y;

		if (width == LastWidth && height == LastHeight) {
			return;
		}

		// A fraction of the parent: with height 200, width 400, EdgeBreadth 1 and EdgeLength 2,
		// edgeWidth is 200*1/(400*2) = 0.25, so a left or right strip spans a quarter of the
		// width. edgeHeight does the same for a top or bottom strip.
		float edgeWidth = height * EdgeBreadth / (width * EdgeLength);
		float edgeHeight = width * EdgeBreadth / (height * EdgeLength);

		SetEdgeGeometry(edgeWidth, edgeHeight);
		SetMainGeometry(edgeWidth, edgeHeight);

		// Stored only after the layout is applied, so later frames skip work until the size
		// changes again.
		LastWidth = width;
		LastHeight = height;
	}

	void SetEdgeGeometry (float edgeWidth, float edgeHeight)
	{
		if (EdgeSection != null) {
			switch (Edge) {
			case eEdge.Left:
				EdgeSection.anchorMin = Vector2.zero;
				EdgeSection.anchorMax = new Vector2(edgeWidth, 1.0f);
				EdgeSection.pivot = new Vector2(edgeWidth / 2.0f, 0.5f);
				break;
			case eEdge.Right:
				EdgeSection.anchorMin = new Vector2(1.0f - edgeWidth, 0.0f);
				EdgeSection.anchorMax = Vector2.one;
				EdgeSection.pivot = new Vector2(1.0f - edgeWidth / 2.0f, 0.5f);
				break;
			case eEdge.Top:
				EdgeSection.anchorMin = new Vector2(0.0f, 1.0f - edgeHeight);
				EdgeSection.anchorMax = Vector2.one;
				EdgeSection.pivot = new Vector2(0.5f, 1.0f - edgeHeight / 2.0f);
				break;
			case eEdge.Bottom:
				EdgeSection.anchorMin = Vector2.zero;
				EdgeSection.anchorMax = new Vector2(1.0f, edgeHeight);
				EdgeSection.pivot = new Vector2(0.5f, edgeHeight / 2.0f);
				break;
			}
		}
	}

	void SetMainGeometry (float edgeWidth, float edgeHeight)
	{
		if (MainSection != null) {
			// The main section's anchors start where the edge strip's anchors end, so together
			// they cover the parent with no gap or overlap.
			switch (Edge) {
			case eEdge.Left:
				MainSection.anchorMin = new Vector2(edgeWidth, 0.0f);
				MainSection.anchorMax = Vector2.one;
				MainSection.pivot = new Vector2(edgeWidth + (1.0f - edgeWidth) / 2.0f, 0.5f);
				break;
			case eEdge.Right:
				MainSection.anchorMin = Vector2.zero;
				MainSection.anchorMax = new Vector2(1.0f - edgeWidth, 1.0f);
				MainSection.pivot = new Vector2((1.0f - edgeWidth) / 2.0f, 0.5f);
				break;
			case eEdge.Top:
				MainSection.anchorMin = Vector2.zero;
				MainSection.anchorMax = new Vector2(1.0f, 1.0f - edgeHeight);
				MainSection.pivot = new Vector2(0.5f, (1.0f - edgeHeight) / 2.0f);
				break;
			case eEdge.Bottom:
				MainSection.anchorMin = new Vector2(0.0f, edgeHeight);
				MainSection.anchorMax = Vector2.one;
				MainSection.pivot = new Vector2(0.5f, edgeHeight + (1.0f - edgeHeight) / 2.0f);
				break;
			}
		}
	}
}
