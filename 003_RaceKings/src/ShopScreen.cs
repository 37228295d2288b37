/*
 * A shop menu whose two buttons, also bound to keys 1 and 2, open either the cash conversion
 * screen or the in-app purchase screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopScreen : UIScreen
{
	[SerializeField]
	[Header("Shop Screen")]
	[KeyboardShortcut(KeyCode.Alpha1)]
	private Button CashButton;

	[SerializeField]
	[KeyboardShortcut(KeyCode.Alpha2)]
	private Button GoldButton;

	public void UI_Cash()
	{
		ScreenManager.NewScreen<CashConversionScreen>(false, true);
	}

	public void UI_Gold()
	{
		ScreenManager.NewScreen<IAPScreen>(false, true);
	}
}
