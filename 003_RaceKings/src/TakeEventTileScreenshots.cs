/*
 * Holds one static flag, false by default, shared by all instances.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TakeEventTileScreenshots : MonoBehaviour
{
	public static bool Active = false;
}
