/*
 * Moves its rect against the parallax offset by scaled shifts, always counting from the offsets
 * recorded in Awake. It registers itself with the nearest ParallaxController above it.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class ParallaxElement : MonoBehaviour
{
	[SerializeField] float HorizontalShift;
	[SerializeField] float VerticalShift;

	RectTransform MyRect;

	Vector2 OrigOffsetMin;
	Vector2 OrigOffsetMax;

	void Awake ()
	{
		MyRect = transform as RectTransform;
		OrigOffsetMin = MyRect.offsetMin;
		OrigOffsetMax = MyRect.offsetMax;
		
		ParallaxController controller = GetComponentInParent<ParallaxController>();
		if (controller == null) {
			Debug.LogError(Topic.UI, this, "No ParallaxController component found in ancestors");
		} else {
			controller.RegisterElement(this);
		}
	}

	public void UpdateOffset (Vector2 offset)
	{
		Vector2 shift = new Vector2(
			offset.x * HorizontalShift,
			offset.y * VerticalShift);
		// Both corners shift by the same amount, so the rect moves without resizing. An offset of
		// 0.1 with HorizontalShift 50 moves it 5 units left.
		MyRect.offsetMin = OrigOffsetMin - shift;
		MyRect.offsetMax = OrigOffsetMax - shift;
	}
}
