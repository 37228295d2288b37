/*
 * Edits an opaque colour with three sliders and passes the new colour to the callback on every
 * channel change. Initialise must run first to set that callback, and Done hides the picker.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class OverlayColourPicker : MonoBehaviour
{
	public Text Title;
	public Slider RedSlider;
	public Slider GreenSlider;
	public Slider BlueSlider;

	private Action<Color> Callback;

	private float Red;
	private float Green;
	private float Blue;

    public void Initialise (string title, Color initial, Action<Color> callback)
    {
		Title.text = title;
		Callback = callback;

		// The sliders and cached channels are set together. Alpha is dropped and always reported
		// as 1.
		RedSlider.value = Red = initial.r;
		GreenSlider.value = Green = initial.g;
		BlueSlider.value = Blue = initial.b;
	}

	public void InvokeCallback ()
	{
		Callback(new Color(Red, Green, Blue, 1.0f));
	}

	public void SetRed (float value)
	{
		Red = value;
		InvokeCallback();
	}

	public void SetGreen (float value)
	{
		Green = value;
		InvokeCallback();
	}

	public void SetBlue (float value)
	{
		Blue = value;
		InvokeCallback();
	}

	public void Done ()
	{
		gameObject.SetActive(false);
	}
}
