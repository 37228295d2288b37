// The part of Unity's frame that is running, as PhaseTimerStart and PhaseTimerStop mark it.
public enum Phase
{
	None,
	FixedUpdate,
	Update,
	Coroutines,
	LateUpdate,
	EndOfFrame,
}

public static class PhaseTracker
{
	public static Phase CurrentPhase { get; private set; }

	public static void SetPhase(Phase phase)
	{
		CurrentPhase = phase;
	}

	public static void UnsetPhase(Phase phase)
	{
		if (CurrentPhase == phase)
		{
			CurrentPhase = Phase.None;
		}
	}
}
