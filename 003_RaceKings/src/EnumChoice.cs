/*
 * A button that picks one value of an enum through an overlay menu. Create instantiates and places
 * it; Initialise builds the menu with one button per value name from EnumUtils.GetValues, then
 * hides it. ShowMenu opens the menu. A click stores the button's index, shows its name, closes the
 * menu and passes the index to the callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EnumChoice : UiControl
{
  public Text ButtonText;
  private int Value;
  private OverlayButtonMenu Menu;
  private Action<int> Callback;
  private List<string> Names = new List<string>();

  public static EnumChoice Create<TEnum>(RectTransform buttonParent, RectTransform overlayParent, int offset, string name, Action<int> callback) where TEnum : struct, IConvertible
  {
    GameObject original = Resources.Load<GameObject>("EnumChoice");
    GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(original);
    RectTransform component1 = gameObject.GetComponent<RectTransform>();
    ((Transform) component1).SetParent((Transform) buttonParent, false);
    component1.anchoredPosition = new Vector2((float) offset, 0.0f);
    EnumChoice component2 = gameObject.GetComponent<EnumChoice>();
    component2.Initialise<TEnum>(overlayParent, name, callback);
    return component2;
  }

  public void Initialise<TEnum>(RectTransform overlayParent, string what, Action<int> callback) where TEnum : struct, IConvertible
  {
    this.Title.text = what;
    GameObject gameObject = Resources.Load<GameObject>("OverlayButtonMenu");
    this.Menu = UnityEngine.Object.Instantiate<GameObject>(gameObject).GetComponent<OverlayButtonMenu>();
    ((Component) this.Menu).transform.SetParent((Transform) overlayParent, false);
    this.Menu.SetTitle(string.Format("Select {0}", (object) what));
    foreach (TEnum @enum in EnumUtils.GetValues<TEnum>())
      this.Names.Add(@enum.ToString());
    // Set before the buttons are added, because ButtonList can run the default button's callback
    // while registering it.
    this.Callback = callback;
    ButtonList buttons = this.Menu.Buttons;
    // SetCount must come before Add so ButtonList knows the layout step and the starting offset.
    buttons.SetCount(this.Names.Count);
    for (int index = 0; index < this.Names.Count; ++index)
    {
      // A for loop shares one index variable across all iterations, so each lambda needs its own
      // copy to report the right button.
      int capture = index;
      buttons.Add(this.Names[index], (UnityEngine.Events.UnityAction) (() => this.SetValue(capture)));
    }
    ((Component) this.Menu).gameObject.SetActive(false);
  }

  public void ShowMenu()
  {
    ((Component) this.Menu).gameObject.SetActive(true);
  }

  private void SetValue(int value)
  {
    // Value is the position in Names, not the enum's numeric value.
    this.Value = value;
    this.ButtonText.text = this.Names[value];
    ((Component) this.Menu).gameObject.SetActive(false);
    this.InvokeCallback();
  }

  public override void InvokeCallback()
  {
    this.Callback(this.Value);
  }
}
