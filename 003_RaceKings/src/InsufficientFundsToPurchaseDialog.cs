/*
 * Shows a dialog telling the player they can't afford a purchase. Its OK button only plays a
 * sound, and its second button opens either the gold purchase screen or the cash conversion
 * screen.
 */
using UnityEngine;

public static class InsufficientFundsToPurchaseDialog
{
    public static void Show(GameObject gameObject, bool premium)
    {
        var settings = new DialogBoxSettings
        {
            DisableAutoTranslate = true,
            Title = Language.Get("TEXT_INSUFFICIENT_FUNDS"),
            Text = Language.Get("TEXT_BETA_UPGRADES_SCREEN_DIALOG_NEW_PRICE_UNAFFORDABLE"),
            PrefabName = "DialogBox_Blank_Untranslated",
            UntranslatedAnalyticsText = "TEXT_BETA_UPGRADES_SCREEN_DIALOG_NEW_PRICE_UNAFFORDABLE",
        };
        settings.AddButton(Language.Get("TEXT_OK"), () =>
        {
            AudioManager.PlaySfx(SFX.UI.Select);
        });
        // The premium flag picks both the currency named in this button's label and which screen
        // the button opens.
        settings.AddButton(Language.Format("TEXT_BUY_CASH_OR_GOLD", (premium) ? Language.Get("TEXT_GOLD") : Language.Get("TEXT_CASH")), () =>
        {
            AudioManager.PlaySfx(SFX.UI.Select);
            if (premium)
            {
                ScreenManager.NewScreen<IAPScreen>();
            }
            else
            {
                ScreenManager.NewScreen<CashConversionScreen>();
            }
        });
        UIScreen.ShowDialogBox(settings);
    }
}
