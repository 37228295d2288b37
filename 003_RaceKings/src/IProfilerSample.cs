// One timed sample a ProfilerReporter graphs: when it ended, and whether a period has passed since a time.
public interface IProfilerSample<TTime> where TTime : struct
{
	TTime End { get; }

	bool HasElapsed(TTime since, float seconds);
}
