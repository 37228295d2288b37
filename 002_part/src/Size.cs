public struct Size<TWidth, THeight> {
  public TWidth Width;
  public THeight Height;

  public Size(TWidth width, THeight height) {
    Width = width;
    Height = height;
  }
}
