using UnityEngine.Events;

// The dialog boxes shown the same way from many places: server trouble, store trouble, not enough gold.
public static class GenericDialogBoxes
{
	public static DialogBox ShowGenericServerError(UnityAction onOk = null)
	{
		return ShowError("TEXT_SERVER_ERROR_DIALOG_TITLE", "TEXT_SERVER_ERROR_DIALOG_BODY", onOk);
	}

	public static DialogBox ShowGenericServerTimeout(UnityAction onOk = null)
	{
		return ShowError("TEXT_SERVER_ERROR_DIALOG_TITLE", "TEXT_SERVER_TIMEOUT_DIALOG_BODY", onOk);
	}

	public static DialogBox ShowGenericCannotConnectToStoreError(UnityAction onOk = null)
	{
		return ShowError("TEXT_STORE_ERROR_DIALOG_TITLE", "TEXT_STORE_CANNOT_CONNECT_DIALOG_BODY", onOk);
	}

	public static DialogBox ShowAdvertsUnavailable(UnityAction onOk = null)
	{
		return ShowError("TEXT_ADVERTS_UNAVAILABLE_DIALOG_TITLE", "TEXT_ADVERTS_UNAVAILABLE_DIALOG_BODY", onOk);
	}

	// |status| ends Success when the player goes to buy gold, Cancel otherwise
	public static DialogBox ShowGenericNotEnoughGoldDialog(GenericStatus status = null)
	{
		var settings = new DialogBoxSettings("TEXT_INSUFFICIENT_FUNDS", "TEXT_CASH_CONVERSION_SCREEN_NOT_ENOUGH_GOLD_DIALOG_TEXT")
		{
			PrefabName = "DialogBox_Blank",
			UntranslatedAnalyticsText = "TEXT_CASH_CONVERSION_SCREEN_NOT_ENOUGH_GOLD_DIALOG_TEXT",
		};
		settings.AddButton("TEXT_OK", () =>
		{
			AudioManager.PlaySfx(SFX.UI.Select);
			if (status != null)
			{
				status.Set(eGenericStatus.Cancel);
			}
		});
		settings.AddUntranslatedButton(Language.Format("TEXT_BUY_CASH_OR_GOLD", Language.Get("TEXT_GOLD")), () =>
		{
			AudioManager.PlaySfx(SFX.UI.Select);
			if (status != null)
			{
				status.Set(eGenericStatus.Success);
			}
			ScreenManager.NewScreen<IAPScreen>();
		});
		return UIScreen.ShowDialogBox(settings);
	}

	private static DialogBox ShowError(string titleLoctag, string textLoctag, UnityAction onOk)
	{
		var settings = new DialogBoxSettings(titleLoctag, textLoctag)
		{
			PrefabName = "DialogBox_Blank",
			UntranslatedAnalyticsText = textLoctag,
			IsErrorMessage = true,
			TestdroidAction = DialogTestdroidAction.Button0,
		};
		settings.AddButton("TEXT_OK", () =>
		{
			AudioManager.PlaySfx(SFX.UI.Select);
			if (onOk != null)
			{
				onOk();
			}
		});
		return UIScreen.ShowDialogBox(settings);
	}
}
