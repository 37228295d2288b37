/*
 * Opens the EventSystem.Update() timer entry each Update, marked to run before EventSystem itself.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[ScriptOrderExecuteBefore(typeof (EventSystem))]
public class PhaseTimerEventSystemStart : MonoBehaviour
{
  private void Update()
  {
    PhaseTimer.UpdateStart("EventSystem");
  }
}
