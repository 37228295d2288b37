/*
 * Applies the shared static background colour to the overlay image before the base Awake runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingOverlay : UIScreen
{
	[Header("LoadingOverlay")]
	[SerializeField]
	private Image Background;

	public static Color BackgroundColour;

	protected override void Awake()
	{
		Background.color = BackgroundColour;
		base.Awake();
	}
}
