/*
 * Edit-mode component that only holds a Target transform reference.
 */
using UnityEngine;

[ExecuteInEditMode]
public class StartLineMesh : MonoBehaviour
{
	public Transform Target;
}
