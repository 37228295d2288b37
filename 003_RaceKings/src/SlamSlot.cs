/*
 * One bracket slot on the slam screen. It holds the name and time labels with their backgrounds,
 * plus positions and a win flag that the slam screen sets at runtime.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlamSlot : MonoBehaviour
{
	public Text NameText;

	public Image NameBackground;

	public Text TimeText;

	public Image TimeBackground;

	[HideInInspector]
	public Vector3 OnScreenPosition;

	[HideInInspector]
	public Vector3 OffScreenPosition;

	[HideInInspector]
	public bool IsAWinner;
}
