/*
 * Overrides Awake, Start and the button action with empty bodies, and none of them calls the base
 * version.
 */
using UnityEngine;
using UnityEngine.UI;

public class FTUETile : BaseTile
{
	protected override void Awake()
	{
	}

	protected override void Start()
	{
	}

	protected override void ButtonAction()
	{
	}

	protected void SetSprite(Sprite sprite)
	{
	}
}
