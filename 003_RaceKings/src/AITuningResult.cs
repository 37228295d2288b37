// The AI's start response time, filled in by LapTimer's tuning coroutines.
public class AITuningResult : WrappedValue<float>
{
}
