using UnityEngine.EventSystems;
using UnityEngine.UI;

// A button that knows whether it is being held down (e.g. to keep stepping a value).
public class HeldButton : Button
{
	public bool Held { get; private set; }

	public override void OnPointerDown(PointerEventData eventData)
	{
		base.OnPointerDown(eventData);
		Held = interactable;
	}

	public override void OnPointerUp(PointerEventData eventData)
	{
		base.OnPointerUp(eventData);
		Held = false;
	}

	protected override void OnDisable()
	{
		Held = false;
		base.OnDisable();
	}
}
