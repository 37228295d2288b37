/*
 * A spinning loading indicator that fades out and destroys itself when Remove is called.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class LoadWheel : MonoBehaviour
{
  private CanvasGroup LoadingWheelCanvasGroup;
  private bool Destroyed;
  [SerializeField]
  private float SpinSpeedInDegrees = 360f;

  private void Awake()
  {
    this.LoadingWheelCanvasGroup = this.GetComponent<CanvasGroup>();
    this.LoadingWheelCanvasGroup.alpha = 1f;
  }

  private void OnDestroy()
  {
    this.Destroyed = true;
  }

  private void Update()
  {
    // At 360 degrees per second and 60 fps, this turns 6 degrees per frame.
    this.gameObject.transform.Rotate(new Vector3(0.0f, 0.0f, -this.SpinSpeedInDegrees * Time.deltaTime));
  }

  public void Remove()
  {
    // The delegate treats its argument as progress from 0 to 1 over 0.5 seconds: alpha falls as it
    // rises, and the object is destroyed at 1.
    new CoroutineLoop(0.5f, (CoroutineLoop.CoroutineLoopDelegate) (duration =>
    {
      // Stops touching the CanvasGroup if the object was destroyed before the fade finished.
      if (this.Destroyed)
        return;
      this.LoadingWheelCanvasGroup.alpha = 1f - duration;
      if ((double) duration < 1.0)
        return;
      Object.Destroy((Object) this.gameObject);
    })).Start();
  }
}
