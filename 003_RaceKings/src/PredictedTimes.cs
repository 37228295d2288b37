// Predicted race times from a cold first lap and hot following laps.
public struct PredictedTimes
{
	public float ColdLap;

	public float HotLap;

	public int NumLaps;

	public PredictedTimes(float coldLap, float hotLap, int numLaps)
	{
		ColdLap = coldLap;
		HotLap = hotLap;
		NumLaps = numLaps;
	}

	public int ClampedNumLaps
	{
		get { return System.Math.Min(NumLaps, LapCalculationResult.MaxTimingLaps); }
	}

	public float Time
	{
		get { return RaceTime(NumLaps); }
	}

	public float ClampedTime
	{
		get { return RaceTime(ClampedNumLaps); }
	}

	public void FromLapCalculationResult(LapCalculationResult result)
	{
		ColdLap = result.ColdLap;
		HotLap = result.HotLap;
		NumLaps = result.NumLaps;
	}

	private float RaceTime(int laps)
	{
		if (laps <= 0)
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
