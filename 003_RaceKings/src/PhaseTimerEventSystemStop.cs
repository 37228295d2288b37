/*
 * Closes the EventSystem.Update() timer entry each Update, marked to run after EventSystem itself.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[ScriptOrderExecuteAfter(typeof (EventSystem))]
public class PhaseTimerEventSystemStop : MonoBehaviour
{
  private void Update()
  {
    PhaseTimer.UpdateStop("EventSystem");
  }
}
