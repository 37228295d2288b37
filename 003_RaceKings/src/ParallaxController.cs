/*
 * Measures how far this rect's world centre sits from its parent Canvas's centre, relative to
 * their sizes, and passes that offset to every registered ParallaxElement. It recomputes on each
 * Update and layout pass but forwards the offset only when it changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class ParallaxController : UIBehaviour, ILayoutController
{
	RectTransformTracker MyTracker;
	RectTransformTracker CanvasTracker;
	Vector2 LastOffset;

	List<ParallaxElement> Elements = new List<ParallaxElement>();

	public void RegisterElement (ParallaxElement element)
	{
		Elements.Add(element);
	}

	protected override void Awake ()
	{
		MyTracker = new RectTransformTracker(transform as RectTransform);
	}

	protected override void Start ()
	{
		CanvasTracker = new RectTransformTracker(FindParentRectTransform<Canvas>());
	}

    public void SetLayoutHorizontal ()
	{
		UpdateElements();
	}

	public void SetLayoutVertical ()
	{
		UpdateElements();
	}

	void Update ()
	{
		UpdateElements();
	}

	void UpdateElements ()
	{
		// The canvas tracker is made in Start, so layout calls before Start return here.
		if (MyTracker == null || CanvasTracker == null) {
			return;
		}

		MyTracker.Update();
		CanvasTracker.Update();

		// Average sizes in overlap region
		Vector2 averageSize = MyTracker.WorldSize + CanvasTracker.WorldSize;
		// It is important to use the world centre, not the local centre.
		// Otherwise the offset values would vary based on the objects size and anchor position.
		Vector2 offsetPixels = MyTracker.WorldCentre - CanvasTracker.WorldCentre;
		// Dividing by the summed size and doubling is dividing by the average. Sizes 800 and 1200
		// with an offset of 100 give 100/2000*2 = 0.1.
		Vector2 normalizedOffset = new Vector2(
			offsetPixels.x / averageSize.x,
			offsetPixels.y / averageSize.y) * 2;

		// Elements are updated only on change, so a static layout costs nothing past the
		// measurement.
		if (normalizedOffset != LastOffset) {
			foreach (ParallaxElement element in Elements) {
				element.UpdateOffset(normalizedOffset);
			}
			LastOffset = normalizedOffset;
		}
	}

	RectTransform FindParentRectTransform <T>()
		where T : Component
	{
		T comp = GetComponentInParent<T>();
		if (comp == null) {
			Debug.LogError(this, "No {0} component found in parents", typeof(T).Name);
			return null;
		} else {
			return (RectTransform)comp.transform;
		}
	}
}
