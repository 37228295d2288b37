/*
 * Holds shared GUIStyle instances built from GUI.skin in the static constructor, plus helpers that
 * return modified copies and leave the original style unchanged. The static constructor reads
 * GUI.skin, which Unity allows only inside OnGUI, so this class must first be touched from GUI
 * code.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class GuiStyle {
  public static GUIStyle CentredLabel;
  public static GUIStyle FlushLabel;
  public static GUIStyle InlineButton;

  static GuiStyle() {
    Init();
  }

  public static GUIStyle ColouredFlushLabel(Color colour) {
    return FlushLabel.Colourise(colour);
  }

  public static GUIStyle FlushCentred(GUIStyle original) {
    return original.Strip(StripEdge.All).Align(TextAnchor.MiddleCenter);
  }

  public static void LogDetails(GUIStyle style) {
    var report = new List<string> {
      "Style {0}:".Args(style.name.Quote()),
      "  margin = {0}".Args(style.margin),
      "  padding = {0}".Args(style.padding)
    };
  }

  public static GUIStyle SetPadding(GUIStyle original, int padding) {
    return new GUIStyle(original) { padding = new RectOffset(padding, padding, padding, padding) };
  }

  /// <summary>
  /// Vertical sets top and bottom, and horizontal sets left and right, to fit RectOffset's left,
  /// right, top, bottom argument order.
  /// </summary>
  public static GUIStyle SetPadding(GUIStyle original, int vertical, int horizontal) {
    return new GUIStyle(original) { padding = new RectOffset(horizontal, horizontal, vertical, vertical) };
  }

  /// <summary>
  /// Arguments come in CSS order (top, right, bottom, left) and are reordered into RectOffset's
  /// left, right, top, bottom.
  /// </summary>
  public static GUIStyle SetPadding(GUIStyle original, int top, int right, int bottom, int left) {
    return new GUIStyle(original) { padding = new RectOffset(left, right, top, bottom) };
  }

  // -------

  private static void Init() {
    CentredLabel = new GUIStyle(GUI.skin.label);
    CentredLabel.alignment = TextAnchor.MiddleCenter;

    FlushLabel = GUI.skin.label.Strip(StripEdge.Horizontal);

    InlineButton = new GUIStyle(GUI.skin.button);
    // Sets 3 pixels of padding on the left and right and 1 pixel on the top and bottom.
    InlineButton.padding = new RectOffset(3, 3, 1, 1);
  }
}
