using System;

[Flags]
public enum StripEdge {
  Left = 1,
  Right = 2,
  Top = 4,
  Bottom = 8,
  Horizontal = Left | Right,
  All = Horizontal | Top | Bottom,
}
