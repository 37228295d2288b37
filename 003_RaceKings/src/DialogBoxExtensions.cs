/*
 * Shows a one-button notice after CurrencyManager reports that currency reached its cap, counting
 * displays in PlayerPrefs so the limit of ten carries across sessions. ButtonCostAndType holds the
 * price that dialog buttons display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[DebuggableClass(DebugPanelFlags.StaticOnly)]
public static class CurrencyCapDialog
{
    private const int MaxTimesToShowCurrencyCapDialog = 10;
    private const string MaxCashDialogCountPrefsKey = "MaxCashDialogCount";

    /// <summary>
    /// The cap flag is cleared and the count saved before the dialog appears, so each capped event
    /// shows once; once the stored count reaches 10 the flag is left set and nothing is shown. The
    /// coroutine finishes in its first step and never waits.
    /// </summary>
    public static IEnumerator ShowIfNeeded()
    {
        int shownDialogCount = PlayerPrefs.GetInt(MaxCashDialogCountPrefsKey, 0);
        if (shownDialogCount < MaxTimesToShowCurrencyCapDialog
            && CurrencyManager.Capped)
        {
            CurrencyManager.ResetCapped();
            shownDialogCount++;
            PlayerPrefs.SetInt(MaxCashDialogCountPrefsKey, shownDialogCount);
            DialogBoxSettings settings = new DialogBoxSettings()
                {
                    Title = "TEXT_CURRENCYCAP_DIALOG_TITLE",
                    Text = "TEXT_CURRENCYCAP_DIALOG_BODY",
                    PrefabName = "DialogBox_Blank",
                    UntranslatedAnalyticsText = "TEXT_CURRENCYCAP_DIALOG_BODY",
                    TestdroidAction = DialogTestdroidAction.Button0,
                };
            settings.AddButton(
                "TEXT_TAP_TO_CONTINUE",
                () =>
                {
                    AudioManager.PlaySfx(SFX.UI.Select);
                }, true
            );
            UIScreen.ShowDialogBox(settings, -1);
            AnalyticsManager.OnCurrencyCapReached();
        }
        yield break;
    }
    
    /// <summary>
    /// Debug buttons reset the stored count to 0 to allow the dialog again, or set it to the limit
    /// to suppress it.
    /// </summary>
    [DebugPanelManualGUI()]
    private static void RenderDebugPanel()
    {
        if (GUILayout.Button("Reset Max Cash Dialog Count"))
        {
            PlayerPrefs.SetInt(MaxCashDialogCountPrefsKey, 0);
        }
        if (GUILayout.Button("Set Max Cash Dialog Count To Limit"))
        {
            PlayerPrefs.SetInt(MaxCashDialogCountPrefsKey, MaxTimesToShowCurrencyCapDialog);
        }
    }
}

/// <summary>
/// Price for one dialog button: amount, currency type and a Scale flag, true unless given, that is
/// handed on to the currency display.
/// </summary>
public struct ButtonCostAndType
{
    public long Cost;
    public Currency.eType Type;
    public bool Scale;

    public ButtonCostAndType(long cost, Currency.eType type, bool scale = true)
    {
        Cost = cost;
        Type = type;
        Scale = scale;
    }
}
