/*
 * Each frame, sets the CanvasGroup alpha on the same object to the alpha of the Button's normal
 * colour or disabled colour, depending on whether the Button is interactable.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonAlphaToCanvasAlpha : MonoBehaviour
{
  private Button Button;
  private CanvasGroup CanvasGroup;

  private void Start()
  {
    Button = GetComponent<Button>();
    CanvasGroup = GetComponent<CanvasGroup>();
  }

  private void Update()
  {
    var newAlpha = Button.interactable ? Button.colors.normalColor.a : Button.colors.disabledColor.a;

    // Writes only on change, so the CanvasGroup is not dirtied every frame.
    if (newAlpha != CanvasGroup.alpha)
      CanvasGroup.alpha = newAlpha;
  }
}
