using UnityEngine;

/// <summary>
/// A set of parameters used in the car visualisation room to check how our car looks
/// if the viewer is at a certain angle
/// </summary>
public class CarPhotoStudioParameters : MonoBehaviour 
{
	public Transform CarNode;
	public SplineLightingNode LightNode;
	/// <summary>
	/// Separate camera and light setups for the garage view and for each side of the versus screen.
	/// </summary>
	public CarPhotoStudioLightAndCamera MyCarsCameraSetup;
	public CarPhotoStudioLightAndCamera VSScreenPlayerCarCameraSetup;
	public CarPhotoStudioLightAndCamera VSScreenOpponentCarCameraSetup;
	public float WheelAngle = -30f;
}
