/*
 * A button that shows a colour as hex and opens an overlay picker. The picker reports back through
 * SetValue, which updates the text and calls the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ColourPicker : UiControl
{
  public Text ButtonText;
  private Color Value;
  private OverlayColourPicker Picker;
  private Action<Color> Callback;

  public void Initialise(RectTransform overlayParent, string name, Color initial, Action<Color> callback)
  {
    this.Title.text = name;
    // Callback must be set before the SetValue call below, because SetValue invokes it immediately
    // with the initial colour.
    this.Callback = callback;
    this.Picker = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>("OverlayColourPicker")).GetComponent<OverlayColourPicker>();
    ((Component) this.Picker).transform.SetParent((Transform) overlayParent, false);
    ((Component) this.Picker).gameObject.SetActive(false);
    this.SetValue(initial);
  }

  public void ShowMenu()
  {
    this.Picker.Initialise(string.Format("Select {0}", (object) this.Title.text), this.Value, (Action<Color>) (colour => this.SetValue(colour)));
    ((Component) this.Picker).gameObject.SetActive(true);
  }

  private void SetValue(Color value)
  {
    this.Value = value;
    // Channels are truncated rather than rounded, and alpha is not shown: (1, 0.5, 0) gives
    // #FF7F00.
    this.ButtonText.text = string.Format("#{0:X2}{1:X2}{2:X2}", (object) (int) (value.r * 255f), (object) (int) (value.g * 255f), (object) (int) (value.b * 255f));
    this.InvokeCallback();
  }

  public override void InvokeCallback()
  {
    this.Callback(this.Value);
  }
}
