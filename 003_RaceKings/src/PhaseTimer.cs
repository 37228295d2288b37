/*
 * Per-class timing hooks that push and pop named CallTimer entries around one component's work
 * inside a frame phase, each gated by that phase's Time flag. Start methods build a
 * "Class.Method()" name once per class and phase and cache it. Stop methods look that name up
 * again, so a Stop needs an earlier Start for the same class and phase. Enabled, the Time flags
 * and CaptureName are shared static state that PhaseTimerStart.StartFrame refreshes at the first
 * FixedUpdate or Update of each frame.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

// PhaseTimer contains public methods for use by PhaseTimerStart, PhaseTimerStop, and PhaseTimer*Start and PhaseTimer*Stop.
public static class PhaseTimer
{
  /// <summary>
  /// These whole-phase entry names are pushed by PhaseTimerStart and popped by PhaseTimerStop,
  /// apart from the per-class names that TimerName builds.
  /// </summary>
  public const string FixedUpdateName = "«FixedUpdate phase»";
  public const string UpdateName = "«Update phase»";
  public const string CoroutinesName = "«Coroutines phase»";
  public const string LateUpdateName = "«LateUpdate phase»";
  public const string EndOfFrameName = "«EndOfFrame phase»";

  /// <summary>
  /// CaptureName is set by StartFrame and reset to null by PhaseTimerStop's end-of-frame report
  /// once the capture is stopped.
  /// </summary>
  public static bool Enabled;
  public static string CaptureName;

  /// <summary>
  /// These flags are copied from Performance only when TimePhases is on, so while it is off they
  /// keep their last values.
  /// </summary>
  public static bool TimeFixedUpdate;
  public static bool TimeUpdate;
  public static bool TimeCoroutines;
  public static bool TimeLateUpdate;
  public static bool TimeEndOfFrame;

  /// <summary>
  /// Each phase has its own cache, so one class can map to both "X.Update()" and "X.LateUpdate()"
  /// without the two colliding.
  /// </summary>
  private static Dictionary<string, string> FixedUpdateNames = new Dictionary<string, string>();
  private static Dictionary<string, string> UpdateNames = new Dictionary<string, string>();
  private static Dictionary<string, string> CoroutinesNames = new Dictionary<string, string>();
  private static Dictionary<string, string> LateUpdateNames = new Dictionary<string, string>();
  private static Dictionary<string, string> EndOfFrameNames = new Dictionary<string, string>();

  public static void FixedUpdateStart(string className)
  {
    if (TimeFixedUpdate)
      CallTimer.Push(TimerName(className, "FixedUpdate", FixedUpdateNames));
  }

  /// <summary>
  /// The cached name is read with the indexer, so calling this with no earlier FixedUpdateStart for
  /// the class throws KeyNotFoundException.
  /// </summary>
  public static void FixedUpdateStop(string className)
  {
    if (TimeFixedUpdate)
      CallTimer.Pop(FixedUpdateNames[className]);
  }

  public static void UpdateStart(string className)
  {
    if (TimeUpdate)
      CallTimer.Push(TimerName(className, "Update", UpdateNames));
  }

  public static void UpdateStop(string className)
  {
    if (TimeUpdate)
      CallTimer.Pop(UpdateNames[className]);
  }

  public static void CoroutinesStart(string className)
  {
    if (TimeCoroutines)
      CallTimer.Push(TimerName(className, "Coroutines", CoroutinesNames));
  }

  public static void CoroutinesStop(string className)
  {
    if (TimeCoroutines)
      CallTimer.Pop(CoroutinesNames[className]);
  }

  public static void LateUpdateStart(string className)
  {
    if (TimeLateUpdate)
      CallTimer.Push(TimerName(className, "LateUpdate", LateUpdateNames));
  }

  public static void LateUpdateStop(string className)
  {
    if (TimeLateUpdate)
      CallTimer.Pop(LateUpdateNames[className]);
  }

  public static void EndOfFrameStart(string className)
  {
    if (TimeEndOfFrame)
      CallTimer.Push(TimerName(className, "EndOfFrame", EndOfFrameNames));
  }

  public static void EndOfFrameStop(string className)
  {
    if (TimeEndOfFrame)
      CallTimer.Pop(EndOfFrameNames[className]);
  }

  /// <summary>
  /// Formats the name only on a cache miss and then reuses the stored string, so "EventSystem" with
  /// "Update" yields "EventSystem.Update()" each frame.
  /// </summary>
  private static string TimerName(string className, string methodName, Dictionary<string, string> cache)
  {
    string name = null;
    if (!cache.TryGetValue(className, out name))
    {
      // not in cache; so construct a new name, cache it, and use it
      string newName = "{0}.{1}()".Args(className, methodName);
      cache[className] = newName;
      name = newName;
    }
    return name;
  }
}
