/*
 * A labelled whole-number slider, created from a Resources prefab and placed at a horizontal
 * offset. InvokeCallback reads the slider, formats the value through Display into the value text
 * and passes it to the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class IntegerSlider : UiControl
{
  [SerializeField]
  private Slider Control;
  [SerializeField]
  private Text Value;
  private Action<int> Callback;
  private Func<int, string> Display;

  public static IntegerSlider Create(RectTransform parent, int offset, string name, int min, int max, Action<int> callback, Func<int, string> display = null)
  {
    GameObject original = Resources.Load<GameObject>("IntegerSlider");
    GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(original);
    RectTransform component = gameObject.GetComponent<RectTransform>();
    ((Transform) component).SetParent((Transform) parent, false);
    component.anchoredPosition = new Vector2((float) offset, 0.0f);
    IntegerSlider integerSlider = gameObject.GetComponent<IntegerSlider>();
    integerSlider.Initialise(name, min, max, callback, display);
    return integerSlider;
  }

  public static IntegerSlider Create(RectTransform parent, int offset, string name, int max, Action<int> callback, Func<int, string> display = null)
  {
    // Convenience overload whose range starts at 0.
    return IntegerSlider.Create(parent, offset, name, 0, max, callback, display);
  }

  private void Initialise(string name, int min, int max, Action<int> callback, Func<int, string> display = null)
  {
    ((UnityEngine.Object) this.gameObject).name = name;
    this.Title.text = name;
    this.Callback = callback;
    // Default formatting uses N0, so 12345 shows with the current culture's group separators, such
    // as 12,345.
    this.Display = display ?? (Func<int, string>) (value => value.ToString("N0"));
    this.Control.minValue = (float) min;
    this.Control.maxValue = (float) max;
    // Initialise sets no value and runs no callback, so the value text keeps the prefab's content
    // until InvokeCallback runs.
    this.Control.wholeNumbers = true;
  }

  public override void InvokeCallback()
  {
    // The cast truncates, which is exact here because wholeNumbers is on.
    int num = (int) this.Control.value;
    this.Value.text = this.Display(num);
    this.Callback(num);
  }
}
