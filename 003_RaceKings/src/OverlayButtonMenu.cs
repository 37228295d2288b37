/*
 * Holds the title text and ButtonList of an overlay menu, such as the one EnumChoice builds.
 */
using UnityEngine;
using UnityEngine.UI;

public class OverlayButtonMenu : MonoBehaviour
{
  public Text Title;
  public ButtonList Buttons;

  public void SetTitle(string text)
  {
    this.Title.text = text;
  }
}
