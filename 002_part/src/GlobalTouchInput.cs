/*
 * Captures Unity's touches once per frame into static lists that other code reads. EnsureExists
 * creates a single persistent GameObject to host the component. Each EarlyUpdate moves the
 * previous frame's touches into LastTouches, then wraps each current Input touch in a MutableTouch
 * and passes it to HandleTouch. A finger whose touch begins on a position that EventBlocker
 * reports as blocked is kept out of Touches until that finger's Ended or Canceled phase.
 */
using System.Collections.Generic;
using UnityEngine;

// MutableTouch stores the mutable state of a Touch.
// Used by its manager GlobalTouchInput to remember Touches between two frame updates.
public struct MutableTouch {
  public int fingerId;
  public TouchPhase phase;
  public int tapCount;
  public float deltaTime;
  public Vector2 deltaPosition;
  public Vector2 position;

  public MutableTouch(Touch touch) {
    fingerId = touch.fingerId;
    phase = touch.phase;
    tapCount = touch.tapCount;
    deltaTime = touch.deltaTime;
    deltaPosition = touch.deltaPosition;
    position = touch.position;
  }

  public override string ToString() {
    return string.Format("fingerId: {0}, phase: {1}, deltaPosition: {2}, position: {3}", fingerId, phase, deltaPosition, position);
  }
}

public class GlobalTouchInput : EarlyUpdates {
  // -------

#pragma warning disable 0162

  private const Topic LogTopic = Topic.Input;

#pragma warning restore 0162

  // -------

  public static List<MutableTouch> Touches = new List<MutableTouch>(16);
  /// <summary>
  /// Holds the previous frame's Touches and is refilled at the start of each EarlyUpdate.
  /// </summary>
  public static List<MutableTouch> LastTouches = new List<MutableTouch>(16);

  private static GlobalTouchInput Instance;

  /// <summary>
  /// Finger ids whose touch began on a blocked position; each entry stays until that finger ends or
  /// is cancelled.
  /// </summary>
  private List<int> IgnoreFingers = new List<int>();
  private Vector2? LastMousePosition;

  // -------

  public static void EnsureExists() {
    if (Instance == null) {
      var go = new GameObject();
      // DontDestroyOnLoad keeps the host object alive across scene loads, so the static lists keep
      // being updated.
      GameObject.DontDestroyOnLoad(go);

      Instance = go.AddComponent<GlobalTouchInput>();
      if (Instance != null)
        go.name = Instance.GetType().Name;
    }
  }

  protected override void EarlyUpdate() {
    // LastTouches must be copied before Touches is cleared, or the previous frame's data would be
    // lost.
    LastTouches.Clear();
    LastTouches.AddRange(Touches);
    Touches.Clear();

    var nTouches = Input.touchCount;

    if (nTouches > 0) {
      Info("Number of touches: {0}", nTouches);

      for (var i = 0; i < nTouches; ++i) {
        // The loop stops at Touches' capacity, which is 16 from construction, so any further
        // touches this frame are dropped with a warning.
        if (i >= Touches.Capacity) {
          Warn("Too many touches [{0}] to handle! (We support [{1}])", nTouches, Touches.Capacity);
          break;
        }

        HandleTouch(new MutableTouch(Input.GetTouch(i)));
      }

      return;
    }
  }

  private void HandleTouch(MutableTouch touch) {
    var fingerId = touch.fingerId;
    var phase = touch.phase;
    var position = touch.position;

    var message = "Touch with finger {0} {1} {2} {3}".Args(fingerId, phase.ToString().ToLower(), phase == TouchPhase.Moved ? "to" : "at", position);
    if (phase == TouchPhase.Began) {
      if (EventBlocker.Blocked(position)) {
        Info("{0}, but that position is blocked so we'll ignore that finger", message, position);
        IgnoreFingers.Add(fingerId);
        return;
      }
    } else {
      // if we've told the input system to ignore this finger, we don't report its
      // movements et al.
      if (IgnoreFingers.Contains(fingerId)) {
        // if it's a terminating event (over/cancelled), then we remove the blocking
        // so other events can happen
        if (phase == TouchPhase.Ended || phase == TouchPhase.Canceled) {
          Info("{0}, removing block", message, position);
          // Ended or Canceled lifts the block, so the next Began for this id is judged afresh
          // against EventBlocker.
          IgnoreFingers.Remove(fingerId);
        } else
          Info("{0}, but it's blocked so ignoring", message, position);

        return;
      }
    }

    Info(message);
    Touches.Add(touch);
  }

  // -------

#pragma warning disable 0162

  private static void Info(string format, params object[] args) {
  }

  private static void Warn(string format, params object[] args) {
    Debug.LogWarning(LogTopic, format, args);
  }

  private static void Error(string format, params object[] args) {
    Debug.LogError(LogTopic, format, args);
  }

#pragma warning restore 0162

}
