using UnityEngine;

// The race camera that follows the player's car.
public class GoProCamera : MonoBehaviour
{
	public CarController TargetCarController;

	public ChaseCamController TargetChaseCamController;
}
