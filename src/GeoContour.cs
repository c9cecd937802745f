namespace SwdeFileModule
{
  /// <summary>
  /// Marks a contour as outer or inner.
  /// </summary>
  public enum GeoContour
  {
    External = 0,
    Internal = 1
  }
}
