using UnityEngine;

// FMI, https://msdn.microsoft.com/en-us/library/microsoft.visualbasic.strings.format.aspx has good summary of C# format strings, e.g. {0,4:F2} means "pad to 4 wide and use 2 decimal places"

public static class Vector2Extensions {
  /// <summary>
  /// Vector2 is passed by value, so the input isn't modified. Callers must use the returned vector.
  /// </summary>
  public static Vector2 SetX(this Vector2 vector2, float x) {
    var v = vector2;
    vector2 = new Vector2(x, v.y);
    return vector2;
  }
  public static Vector2 SetY(this Vector2 vector2, float y) {
    var v = vector2;
    vector2 = new Vector2(v.x, y);
    return vector2;
  }

  public static string ToStringWithPrecision(this Vector2 vector2, int precision) {
    // Doubled braces are literal. For example, precision 2 builds "({0:F2}, {1:F2})", which prints
    // "(1.50, -0.25)".
    var format = string.Format("({{0:F{0}}}, {{1:F{0}}})", precision);
    return string.Format(format, vector2.x, vector2.y);
  }
}
