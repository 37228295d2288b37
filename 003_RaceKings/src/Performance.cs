// Which parts of the frame PhaseTimerStart times (read at the start of each frame); edited from the debug panel.
[DebuggableClass(DebugPanelFlags.EditAllPublicFields)]
public class Performance
{
	[DebugPanelClassInstance]
	public static Performance Instance { get; private set; } = new Performance();

	public bool TimePhases;
	public bool TimeFixedUpdate;
	public bool TimeUpdate;
	public bool TimeCoroutines;
	public bool TimeLateUpdate;
	public bool TimeEndOfFrame;
}
