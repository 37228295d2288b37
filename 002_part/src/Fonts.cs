/*
 * Gives static access to a font asset loaded lazily from Resources under ResourceName. If the load
 * fails, a warning is logged and an empty instance with the field defaults (size 20, no fonts) is
 * created and cached instead.
 */
using System.Collections.Generic;
using UnityEngine;

public class Fonts : ScriptableObject {
  private const string ResourceName = "Fonts";

  private static Fonts Instance;

  [SerializeField]
  private Font DefaultFont;

  [SerializeField]
  private List<Font> OtherFonts;

  [SerializeField]
  private int DefaultFontSize = 20;

  public static Font Default { get { return GetInstance().DefaultFont; } }
  public static int DefaultSize { get { return GetInstance().DefaultFontSize; } }

  private static Fonts GetInstance() {
    if (Instance == null) {
      Instance = Resources.Load<Fonts>(ResourceName);
      if (Instance == null) {
        Debug.LogWarning("Failed to load resource {0}", ResourceName.Quote());
        Instance = CreateInstance<Fonts>();
      }
    }
    return Instance;

  }
}
