/*
 * A labelled slider that reports its current float value to a callback.
 */
using System;
using UnityEngine.UI;

public class FloatRange : UiControl
{
  public Slider Slider;
  private Action<float> Callback;

  public void Initialise(string title, float initial, float minimum, float maximum, Action<float> callback)
  {
    this.Title.text = title;
    this.Callback = callback;
    this.Slider.minValue = minimum;
    this.Slider.maxValue = maximum;
    // The range is set first so the initial value is clamped against the new limits, not the
    // prefab's.
    this.Slider.value = initial;
  }

  public override void InvokeCallback()
  {
    this.Callback(this.Slider.value);
  }
}
