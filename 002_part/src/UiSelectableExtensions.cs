/*
 * Sets a Selectable's interactable flag, assigning it only when the value changes.
 */
using UnityEngine.UI;

public static class UiSelectableExtensions {
  public static void SetInteractable(this Selectable selectable, bool interactable) {
    if (interactable != selectable.interactable)
      selectable.interactable = interactable;
  }
}
