/*
 * Shows a price-changed dialog from a coroutine and waits until the player answers. The status
 * ends as Success only if the player chooses to buy and can afford the new price. ShowInternal
 * builds the dialog, and its callbacks clear a local busy flag that the coroutine polls each
 * frame. When funds fall short, the insufficient-funds dialog opens on the next frame, and the
 * wait then ends as a halt.
 */
using System.Collections;
using UnityEngine;

[DebuggableClass(DebugPanelFlags.StaticOnly)]
public static class NewPriceFromServerDialog
{
    public static IEnumerator ShowCoroutine(GenericStatus status, GameObject gameObject, long oldPrice, long newPrice, bool payWithGold)
    {
        // Starting from Fail means that a cancel or an unaffordable price leaves the status failed
        // without any extra code.
        status.ResetToFail();
        bool busy = true;

        ShowInternal(gameObject, () =>
        {
            busy = false;
            status.Set(eGenericStatus.Success);
        },
        () =>
        {
            busy = false;
        }, oldPrice, newPrice, payWithGold);

        while (busy)
            yield return null;
    }

    [DebugButton("Show Insufficient Funds", new object[] { null, null, null, 100L, 200L, true })]
    private static void ShowInternal(GameObject gameObject, System.Action onContinue, System.Action onHalt, long oldPrice, long newPrice, bool premium)
    {
        var settings = new DialogBoxSettings
        {
            DisableAutoTranslate = true,
            Title = Language.Get("TEXT_PURCHASE_DIALOG_NEW_PRICE_TITLE"),
            Text = Language.Format("TEXT_PURCHASE_DIALOG_NEW_PRICE_TEXT", (premium) ? "¦" : "¤", oldPrice.ToString("N0"), newPrice.ToString("N0")),
            OptionToTriggerOnBackButton = (int)eDialogBoxButton.Left,
            PrefabName = "DialogBox_Blank",
            UntranslatedAnalyticsText = "TEXT_PURCHASE_DIALOG_NEW_PRICE_TEXT",
        };
        settings.AddButton("TEXT_CANCEL", () =>
        {
            AudioManager.PlaySfx(SFX.UI.Back);
            onHalt.Invoke();
        });
        settings.AddButton("TEXT_BUY", delegate
        {
            AudioManager.PlaySfx(SFX.UI.Select);
            PlayerProfile profile = ProfileManager.PlayerProfile;
            // The balance of the chosen currency is checked against newPrice. For example, with
            // 150 gold, newPrice 200 and premium true, isOk is false.
            bool isOk = (premium && profile.CurrentPremium >= newPrice) || (!premium && profile.CurrentCash >= newPrice);

            if (!isOk)
            {
                DeferredAction.InvokeNextFrame(delegate
                {
                    InsufficientFundsToPurchaseDialog.Show(gameObject, premium);
                    onHalt?.Invoke();
                });
                return;
            }
            onContinue?.Invoke();
        });
        UIScreen.ShowDialogBox(settings);
    }
}
