using System.Collections.Generic;
using UnityEngine;

// Put on a UI element (e.g. an overlay) to stop touches on it from reaching the game's own touch input.
public class EventBlocker : MonoBehaviour {
  private static readonly List<EventBlocker> Active = new List<EventBlocker>();

  private void OnEnable() {
    Active.Add(this);
  }

  private void OnDisable() {
    Active.Remove(this);
  }

  public static bool Blocked(Vector2 screenPos) {
    foreach (EventBlocker blocker in Active) {
      var rect = blocker.transform as RectTransform;
      Vector2 local;
      if (rect != null && RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, screenPos, null, out local) && rect.rect.Contains(local))
        return true;
    }
    return false;
  }
}
