/// <summary>
/// A track a race event is raced on, and for how many laps
/// </summary>
public class RaceEventTrackData
{
	public string TrackName;
	public int Laps;
}
