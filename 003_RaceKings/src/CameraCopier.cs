/*
 * Makes Target render only the named layer and removes that layer from the main camera. Each frame
 * it copies the main camera's pose, clip planes and field of view onto Target.
 */
using UnityEngine;

public class CameraCopier : MonoBehaviour
{
  public Camera Target;
  public string LayerName;

  private void Start()
  {
    // An unknown layer name gives -1, and 1 << -1 in C# sets bit 31.
    int num = 1 << LayerMask.NameToLayer(this.LayerName);
    this.Target.cullingMask = num;
    Camera main = Camera.main;
    if ((Object) main == (Object) null)
    {
      Debug.LogError("No main camera!");
    }
    else
    {
      Camera.main.cullingMask = Camera.main.cullingMask & ~num;
    }
  }

  private void Update()
  {
    Camera main = Camera.main;
    if ((Object) main == (Object) null)
    {
      Debug.LogWarning("No main camera!");
    }
    else
    {
      this.Target.transform.position = main.transform.position;
      this.Target.transform.rotation = main.transform.rotation;
      this.Target.farClipPlane = main.farClipPlane;
      this.Target.fieldOfView = main.fieldOfView;
      this.Target.nearClipPlane = main.nearClipPlane;
    }
  }
}
