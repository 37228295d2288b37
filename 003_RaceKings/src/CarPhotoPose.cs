using UnityEngine;

// Marks a camera that poses the car for the photo studio.
public class CarPhotoPose : MonoBehaviour
{
}
