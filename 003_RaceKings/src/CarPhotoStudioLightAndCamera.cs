using System;
using UnityEngine;

// One camera set-up of the car photo studio: the posed camera that takes the snapshot and the light that goes with it.
[Serializable]
public class CarPhotoStudioLightAndCamera
{
	public Camera Camera;
	public Light Light;
}
