/*
 * Pressing this tile opens the IAP screen through the screen manager.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopTile : BaseTile
{
	protected override void ButtonAction()
	{
		ScreenManager.NewScreen<IAPScreen>();
	}
}
