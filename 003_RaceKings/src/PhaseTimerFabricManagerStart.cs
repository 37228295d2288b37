/*
 * Opens the FabricManager.Update() timer entry each Update, marked to run before FabricManager.
 */
using Fabric;
using UnityEngine;

[ScriptOrderExecuteBefore(typeof (FabricManager))]
public class PhaseTimerFabricManagerStart : MonoBehaviour
{
  private void Update()
  {
    PhaseTimer.UpdateStart("FabricManager");
  }
}
