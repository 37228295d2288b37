using UnityEngine;

/// <summary>
/// The lowest script order makes each phase open before any other script's callback.
/// </summary>
[ScriptOrder(-9999)]
public class PhaseTimerStart : MonoBehaviour
{
  /// <summary>
  /// This is written only when timing is enabled. While disabled, every FixedUpdate and Update
  /// re-enters StartFrame and re-reads the settings.
  /// </summary>
  private int LastFrame;

  /// <summary>
  /// FixedUpdate may run zero or several times per frame. The previous FixedUpdate, or last frame's
  /// EndOfFrame, is closed before this phase opens.
  /// </summary>
  private void FixedUpdate()
  {
    // first, check phase; it changed, so we need to clean up
    if (PhaseTracker.CurrentPhase == Phase.EndOfFrame)
      PhaseTimerStop.EndOfFrame();
    else if (PhaseTracker.CurrentPhase == Phase.FixedUpdate)
      PhaseTimerStop.FixedUpdate();

    // second, do frame boundary handling (first invocation of the current frame)
    int frame = Time.frameCount;
    // The first FixedUpdate or Update of a frame starts the new capture, after the previous phase
    // was closed above.
    if (frame != LastFrame)
      StartFrame(frame);

    // third, FixedUpdate-specific stuff
    if (PhaseTimer.Enabled && PhaseTimer.TimeFixedUpdate)
    {
      // Every Stop pauses after its pop, so the timer is unpaused before this phase is pushed.
      CallTimer.Unpause();
      CallTimer.Push(PhaseTimer.FixedUpdateName);
    }

    // fourth, FixedUpdate is now the current phase
    PhaseTracker.SetPhase(Phase.FixedUpdate);
  }

  private void Update()
  {
    // first, check phase; it changed, so we need to clean up
    if (PhaseTracker.CurrentPhase == Phase.EndOfFrame)
      PhaseTimerStop.EndOfFrame();
    else if (PhaseTracker.CurrentPhase == Phase.FixedUpdate)
      PhaseTimerStop.FixedUpdate();

    // second, do frame boundary handling (first invocation of the current frame)
    int frame = Time.frameCount;
    if (frame != LastFrame)
      StartFrame(frame);

    // third, Update-specific stuff
    if (PhaseTimer.Enabled && PhaseTimer.TimeUpdate)
    {
      CallTimer.Unpause();
      CallTimer.Push(PhaseTimer.UpdateName);
    }

    // fourth, Update is now the current phase
    PhaseTracker.SetPhase(Phase.Update);
  }

  /// <summary>
  /// Called from PhaseTimerStop.Update and closed again at the start of LateUpdate.
  /// </summary>
  public static void Coroutine()
  {
    // coroutines are a special update: there can be multiple unrelated coroutines that start and run concurrently
    // while there isn't much we can do for the coroutines themselves, to make the phases for coroutines consistent with the other phase timers
    // we'll be lenient in the frame boundary handling here and assume the coroutine phase starts directly from an Update phase

    if (PhaseTimer.Enabled && PhaseTimer.TimeCoroutines)
    {
      CallTimer.Unpause();
      CallTimer.Push(PhaseTimer.CoroutinesName);
    }

    // Coroutine is now the current phase
    PhaseTracker.SetPhase(Phase.Coroutines);
  }

  private void LateUpdate()
  {
    // first, clean up coroutine phase, which isn't stopped elsewhere
    PhaseTimerStop.Coroutine();

    // second, LateUpdate-specific stuff
    if (PhaseTimer.Enabled && PhaseTimer.TimeLateUpdate)
    {
      CallTimer.Unpause();
      CallTimer.Push(PhaseTimer.LateUpdateName);
    }

    // third, LateUpdate is now the current phase
    PhaseTracker.SetPhase(Phase.LateUpdate);
  }

  /// <summary>
  /// Called at the end of PhaseTimerStop.LateUpdate. It stays open until the next frame's first
  /// FixedUpdate or Update.
  /// </summary>
  public static void EndOfFrame()
  {
    // first, EndOfFrame-specific stuff
    // all other phases were ended already, so we're just left with EndOfFrame
    if (PhaseTimer.Enabled && PhaseTimer.TimeEndOfFrame)
    {
      CallTimer.Unpause();
      CallTimer.Push(PhaseTimer.EndOfFrameName);
    }

    // second, EndOfFrame is now the current phase
    PhaseTracker.SetPhase(Phase.EndOfFrame);
  }

  // either first invocation of FixedUpdate or Update for this frame
  // clean up from previous frame (if any) and prepare this frame
  private void StartFrame(int frame)
  {
    Performance performance = Performance.Instance;

    // The assignment sits inside the test. A disabled frame skips the flags and the capture, and
    // LastFrame is not updated.
    if (!(PhaseTimer.Enabled = performance.TimePhases))
      return;

    PhaseTimer.TimeFixedUpdate = performance.TimeFixedUpdate;
    PhaseTimer.TimeUpdate = performance.TimeUpdate;
    PhaseTimer.TimeCoroutines = performance.TimeCoroutines;
    PhaseTimer.TimeLateUpdate = performance.TimeLateUpdate;
    PhaseTimer.TimeEndOfFrame = performance.TimeEndOfFrame;

    // For example, frame 12345 gives "Frame 12,345" under comma-grouping cultures.
    PhaseTimer.CaptureName = "Frame {0:N0}".Args(frame);
    CallTimer.Start(PhaseTimer.CaptureName, true);
    // The timer is left paused, and only the timed phases unpause it.
    CallTimer.Pause();

    LastFrame = frame;
  }
}
