// Lap times of one timed run of the track: the first (cold) lap and the following (hot) laps.
public class LapCalculationResult
{
	// LapTimer.MaxTimingLaps: laps beyond it are not timed.
	public const int MaxTimingLaps = 2;

	public int NumLaps { get; private set; }

	public float ColdLap;

	public float HotLap;

	public int ClampedNumLaps
	{
		get { return System.Math.Min(NumLaps, MaxTimingLaps); }
	}

	public bool Success
	{
		get { return Time > 0.0f; }
	}

	public float Time
	{
		get { return RaceTime(NumLaps); }
	}

	public float ClampedTime
	{
		get { return RaceTime(ClampedNumLaps); }
	}

	public void Reset()
	{
		Reset(NumLaps);
	}

	public void Reset(int numLaps)
	{
		NumLaps = numLaps;
		ColdLap = 0.0f;
		HotLap = 0.0f;
	}

	private float RaceTime(int laps)
	{
		if (laps <= 0 || ColdLap <= 0.0f || (laps > 1 && HotLap <= 0.0f))
		{
			return 0.0f;
		}

		return ColdLap + HotLap * (laps - 1);
	}

	public override string ToString()
	{
		return string.Format("Time: {0:F4}, cold: {1:F4}, hot: {2:F4}, laps: {3}", Time, ColdLap, HotLap, NumLaps);
	}
}
