/*
 * A ScriptableObject asset holding four prefab references, with a constant ResourceName string.
 */
using UnityEngine;

public class TyreSmokePrefabs : ScriptableObject {

	public const string ResourceName = "TyreSmokePrefabs";

	public GameObject Wheel;
	public GameObject Trail;
	public GameObject StartlineRight;
	public GameObject StartlineLeft;
}
