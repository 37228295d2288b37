/*
 * Closes the FabricManager.Update() timer entry each Update, marked to run after FabricManager.
 */
using Fabric;
using UnityEngine;

[ScriptOrderExecuteAfter(typeof (FabricManager))]
public class PhaseTimerFabricManagerStop : MonoBehaviour
{
  private void Update()
  {
    PhaseTimer.UpdateStop("FabricManager");
  }
}
