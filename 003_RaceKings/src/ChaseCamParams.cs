/*
 * Component that groups global, performance and camera car parameter objects on one GameObject.
 */
using UnityEngine;

public class ChaseCamParams : MonoBehaviour 
{
	public GlobalCarParams 		Global;
	public CarPerformanceParams	Performance;
	public CarCameraParams		Camera;
}
