/// <summary>
/// Returns the localised text for TRACK_ plus the upper-cased id, or an empty string for null or
/// empty input.
/// </summary>
public static class TrackNames
{
  public static string GetLocalisedTrackName(string track)
  {
    if (string.IsNullOrEmpty(track))
      return string.Empty;
    return Language.Get("TRACK_" + track.ToUpper());
  }
}
