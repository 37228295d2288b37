using System;

// A countdown in real time.
public class GameTimer
{
	private readonly TimeSpan Duration;
	private DateTime End;

	public GameTimer(TimeSpan duration)
	{
		Duration = duration;
		End = DateTime.UtcNow + duration;
	}

	public void Start()
	{
		End = DateTime.UtcNow + Duration;
	}

	public TimeSpan TimeRemaining
	{
		get
		{
			TimeSpan remaining = End - DateTime.UtcNow;
			return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
		}
	}
}
