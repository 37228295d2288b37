/*
 * Builds and shows a two-button quit confirmation using text that is already localized. Cancel
 * plays a back sound and runs the optional dismiss callback. Quit plays a select sound and ends
 * the application. The back button is mapped to option 0, the first button added, which is Cancel.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public static class QuitUtilities
{
    public static void ShowPopup(System.Action dismissAction = null)
    {
        var db = new DialogBoxSettings
        {
            DisableAutoTranslate = true,
            Title = Language.Get("TEXT_QUIT_POPUP_TITLE"),
            Text = Language.Get("TEXT_QUIT_POPUP_TEXT"),
            OptionToTriggerOnBackButton = 0,
            PrefabName = "DialogBox_Blank",
            UntranslatedAnalyticsText = "TEXT_QUIT_POPUP_TEXT"
        };

        // The dismiss callback runs only on Cancel; choosing Quit never invokes it.
        db.AddButton("TEXT_CANCEL", () =>
        {
            AudioManager.PlaySfx(SFX.UI.Back);
            if (dismissAction != null)
            {
                dismissAction();
            }      
        });

        db.AddButton("TEXT_QUIT_POPUP_QUIT", () =>
        {
            AudioManager.PlaySfx(SFX.UI.Select);
            Application.Quit();
        });

        UIScreen.ShowDialogBox(db);
    }
}
