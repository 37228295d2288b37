using System;
using UnityEngine;

public abstract class LoadableBehaviour : MonoBehaviour {
  [NonSerialized]
  private bool Initialised;

  /// <summary>
  /// OnLoad runs only on the first enable; later re-enables skip it. Initialised isn't serialized,
  /// so instantiated copies start uninitialised and load again.
  /// </summary>
  protected virtual void OnEnable() {
    if (Initialised)
      return;

    OnLoad();
    // Set only after OnLoad returns, so if OnLoad throws, the next enable retries it.
    Initialised = true;
  }

  // called after Unity has invoked OnEnable, on behalf of the
  // component
  protected abstract void OnLoad();
}
