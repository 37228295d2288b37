/*
 * Measures frame rate in batches of UpdateInterval unscaled seconds and recomputes CurrentFps and
 * MsPerFrame when a batch ends. SetThisFrame is true only on that frame.
 */
using UnityEngine;

// FMI see http://wiki.unity3d.com/index.php/Frames_Per_Second

public class Fps : MonoBehaviour {
  public float UpdateInterval = 0.5f;

  private float Elapsed;
  private int Frames;

  public float CurrentFps {
    get;
    private set;
  }

  public float MsPerFrame {
    get;
    private set;
  }

  public bool SetThisFrame {
    get;
    private set;
  }

  private void Update() {
    Frames++;
    Elapsed += Time.unscaledDeltaTime;

    if (Elapsed < UpdateInterval) {
      SetThisFrame = false;
      return;
    }

    CurrentFps = Frames / Elapsed;
    MsPerFrame = (Elapsed * 1000) / Frames;
    Elapsed = 0;
    Frames = 0;

    SetThisFrame = true;
  }
}
