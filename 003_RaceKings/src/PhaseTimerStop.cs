/*
 * Ends each frame phase: it clears the phase in PhaseTracker, pops that phase's CallTimer entry
 * and pauses the timer. Update then starts the coroutine phase, and LateUpdate starts the
 * end-of-frame phase. PhaseTimerStart calls the static FixedUpdate, EndOfFrame and Coroutine stops
 * when a later phase begins. A coroutine started in Awake waits for each end of frame and stops
 * the frame-wide capture named by PhaseTimer.CaptureName.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ScriptOrder(9999)]
public class PhaseTimerStop : MonoBehaviour
{
  /// <summary>
  /// OnDestroy sets this flag, which ends the EndOfFrameReport loop at its next check.
  /// </summary>
  private bool Destroyed;
  /// <summary>
  /// A single shared WaitForEndOfFrame is yielded on every pass, so no new instance is made each
  /// frame.
  /// </summary>
  private static YieldInstruction EndOfFrameYield = new WaitForEndOfFrame();

  private void Awake()
  {
    // clean up after the end of the previous frame (if any)
    CoroutineHelper.StartCoroutine(EndOfFrameReport());
  }

  private void OnDestroy()
  {
    Destroyed = true;
  }

  public static void FixedUpdate()
  {
    PhaseTracker.UnsetPhase(Phase.FixedUpdate);

    if (PhaseTimer.Enabled && PhaseTimer.TimeFixedUpdate)
    {
      CallTimer.Pop(PhaseTimer.FixedUpdateName);
      CallTimer.Pause();
    }
  }

  private void Update()
  {
    PhaseTracker.UnsetPhase(Phase.Update);

    if (PhaseTimer.Enabled && PhaseTimer.TimeUpdate)
    {
      CallTimer.Pop(PhaseTimer.UpdateName);
      CallTimer.Pause();
    }

    // the coroutine phase follows the end of Update
    PhaseTimerStart.Coroutine();
  }

  public static void Coroutine()
  {
    PhaseTracker.UnsetPhase(Phase.Coroutines);

    if (PhaseTimer.Enabled && PhaseTimer.TimeCoroutines)
    {
      CallTimer.Pop(PhaseTimer.CoroutinesName);
      CallTimer.Pause();
    }
  }

  private void LateUpdate()
  {
    PhaseTracker.UnsetPhase(Phase.LateUpdate);

    if (PhaseTimer.Enabled && PhaseTimer.TimeLateUpdate)
    {
      CallTimer.Pop(PhaseTimer.LateUpdateName);
      CallTimer.Pause();
    }

    // move from end of LateUpdate to EndOfFrame timing
    PhaseTimerStart.EndOfFrame();
  }

  public static void EndOfFrame()
  {
    PhaseTracker.UnsetPhase(Phase.EndOfFrame);

    if (PhaseTimer.Enabled && PhaseTimer.TimeEndOfFrame)
    {
      CallTimer.Pop(PhaseTimer.EndOfFrameName);
      CallTimer.Pause();
    }
  }

  private IEnumerator<YieldInstruction> EndOfFrameReport()
  {
    while (!Destroyed)
    {
      yield return EndOfFrameYield;

      string name = PhaseTimer.CaptureName;
      // If Stop throws, the exception is logged and ForceStop is called instead, and CaptureName
      // is cleared in both cases.
      if (CallTimer.Running)
      {
        try
        {
          CallTimer.Stop(name);
        }
        catch (Exception exception)
        {
          Debug.LogWarning(Debug.FormatException(exception, "stopping CallTimer for {0}", name));
          CallTimer.ForceStop("exception during normal stop");
        }

        PhaseTimer.CaptureName = null;
      }
      else if (name != null)
      {
        // Only warns when a capture name was set but no capture is running, while a null name
        // passes silently.
        Debug.LogWarning("CallTimer not running for {0}", name.Quote());
      }
    }
  }
}
