using UnityEngine;
using UnityEngine.UI;

public static class UiButtonExtensions
{
	/// <summary>
	/// Determines whether this <see cref="UnityEngine.UI.Button"/> is active and interactable.
	/// </summary>
	/// <returns><c>true</c> if this instance is active and interactable; otherwise, <c>false</c>.</returns>
	public static bool ActiveAndInteractable( this Button button )
	{
		// activeInHierarchy is also false when any parent is inactive.
		if (!button.gameObject.activeInHierarchy || !button.interactable)
		{
			return false;
		}
		// interactable only reflects the button itself, ignoring ancestor groups
		var groups = button.GetComponentsInParent<CanvasGroup>();
		foreach (var group in groups)
		{
			if (!group.interactable)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Clicks the on key.
	/// </summary>
	/// <param name="button">Button.</param>
	/// <param name="key">Key.</param>
	public static bool ClickOnKey( this Button button, KeyCode key )
	{
		// GetKeyDown is true only in the frame the key goes down, so this must be polled every
		// frame.
		if (!Input.GetKeyDown( key ) )
		{
			return false;
		}
		if (!button.ActiveAndInteractable())
		{
			return false;
		}
		// Listeners are invoked directly, without the button's press transition. The method
		// returns true only when a click was sent.
		button.onClick.Invoke();
		return true;
	}

	/// <summary>
	/// Sets the text of a button.
	/// </summary>
	/// <param name="button">Button.</param>
	/// <param name="text">Text.</param>
	public static void SetText( this Button button, string text )
	{
		// Nothing happens when the button has no label.
		var label = button.GetText();
		if (label != null)
		{
			label.text = text;
		}
	}

	/// <summary>
	/// Gets the text of a button.
	/// </summary>
	/// <param name="button">Button.</param>
	public static Text GetText( this Button button )
	{
		// Only direct children are searched and the first Text wins. The button's own object and
		// deeper descendants are not checked.
		foreach (Transform child in button.transform)
		{
			var text = child.gameObject.GetComponent<Text>();
			if (text != null)
			{
				return text;
			}
		}
		return null;
	}

	/// <summary>
	/// Duplicate the specified button, with an optional positionOffset to move the origin of the new button.
	/// </summary>
	/// <param name="button">Button to duplicate.</param>
	/// <param name="parent">Parent of duplicate.</param>
	/// <param name="offset">Offset.</param>
	public static Button Duplicate( this Button button, RectTransform parent, Vector2 offset )
	{
		// Instantiate copies the button's whole GameObject hierarchy.
		var newButton = Object.Instantiate( button );
		var rect = newButton.transform as RectTransform;
		rect.SetParent( parent, false );
		// readjust new button origin
		rect.offsetMin += offset;
		rect.offsetMax += offset;

		return newButton;
	}

	/// <summary>
	/// Set the color multiplier for a button's colour states.
	/// </summary>
	/// <param name="button">Button.</param>
	/// <param name="newMultiplier">New multiplier.</param>
	public static void SetColourMultiplier( this Button button, float newMultiplier )
	{
		// ColorBlock is a struct, so it is copied, changed and assigned back. Editing a field of
		// button.colors would not reach the button.
		var colours = button.colors;
		colours.colorMultiplier = newMultiplier;
		button.colors = colours;
	}
}
