/*
 * Accumulates frame-rate statistics over an interval that lasts until ResetInterval is next
 * called. Update counts frames and unscaled seconds in a short batch. Once UpdatePeriod seconds
 * have passed, the batch's frames and time are added to the interval totals, its FPS updates the
 * interval min and max, and the batch restarts. The clamped frame count credits at least
 * MinClampedFPS frames per second, so slow batches enter the clamped average at that floor rate.
 */
using UnityEngine;

public class FPSLogger : PersistentSingleton<FPSLogger> {
  public float IntervalTime {
    get;
    private set;
  }

  public float IntervalFrames {
    get;
    private set;
  }

  public float IntervalFramesClamped {
    get;
    private set;
  }

  public float IntervalMinFPS {
    get;
    private set;
  }

  public float IntervalMaxFPS {
    get;
    private set;
  }

  public float IntervalAverageFPS {
    get {
      // Before the first batch completes, IntervalTime is 0, so this float division gives NaN or
      // infinity.
      return IntervalFrames / IntervalTime;
    }
  }

  public float IntervalAverageFPSClamped {
    get {
      return IntervalFramesClamped / IntervalTime;
    }
  }

  private float UpdateTimer;
  private int UpdateFrames;

  [SerializeField]
  private float UpdatePeriod = 1f;

  [SerializeField]
  private float MinClampedFPS = 10;

  private void Start() {
    ResetInterval();
  }

  public void ResetInterval() {
    IntervalTime = 0;
    IntervalFrames = 0;
    IntervalFramesClamped = 0;
    // Extremes start at opposite limits so that the first batch's FPS becomes both the min and the
    // max.
    IntervalMinFPS = float.MaxValue;
    IntervalMaxFPS = float.MinValue;
  }

  private void Update() {
    UpdateFrames++;
    UpdateTimer += Time.unscaledDeltaTime;

    if (UpdateTimer < UpdatePeriod)
      return;

    float currentFPS = UpdateFrames / UpdateTimer;
    float currentMsPerFrame = (UpdateTimer * 1000) / UpdateFrames;
    // Example: 3 frames over 1.2 s with MinClampedFPS 10 gives max(3, 12) = 12 clamped frames.
    float currentFramesClampled = Mathf.Max(UpdateFrames, UpdateTimer * MinClampedFPS);

    IntervalTime += UpdateTimer;
    IntervalFrames += UpdateFrames;
    IntervalFramesClamped += currentFramesClampled;
    IntervalMinFPS = Mathf.Min(currentFPS, IntervalMinFPS);
    IntervalMaxFPS = Mathf.Max(currentFPS, IntervalMaxFPS);

    UpdateFrames = 0;
    UpdateTimer = 0;

    if (Debug.Enabled(Topic.FPS)) {
    }
  }
}
