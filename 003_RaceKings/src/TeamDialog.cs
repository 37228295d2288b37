using System.Collections;

/// <summary>
/// Local dialogs pertaining to Teams.
/// Used to abstract away several lines of dialog code that is repeated.
/// </summary>
[DebuggableClass(DebugPanelFlags.StaticOnly)]
public static class TeamDialog
{
    /// <summary>
    /// Show a dialog alerting the player about a duplicate name.
    /// The provided pop-up status object is set to success after Ok is pressed.
    /// </summary>
    public static IEnumerator ShowDuplicateNameCoroutine(GenericStatus status)
    {
        // Uses the Ok/Cancel variant, so status is Success only when Ok is pressed; Cancel leaves
        // it failed.
        yield return ShowOkCancelCoroutine(status, "TEXT_DIALOG_DUPLICATE_TEAM_NAME_TITLE", "TEXT_DIALOG_DUPLICATE_TEAM_NAME_BODY");
    }

    /// <summary>
    /// Shows a local popup with ok button.
    /// </summary>
    public static IEnumerator ShowOkCoroutine(GenericStatus status, string titleTag, string bodyTag, bool untranslated = true)
    {
        yield return ShowWorkerCoroutine(status, titleTag, bodyTag, untranslated, false);
    }

    /// <summary>
    /// Shows a local popup with ok and cancel buttons.
    /// </summary>
    public static IEnumerator ShowOkCancelCoroutine(GenericStatus status, string titleTag, string bodyTag, bool untranslated = true)
    {
        yield return ShowWorkerCoroutine(status, titleTag, bodyTag, untranslated, true);
    }

    private static IEnumerator ShowWorkerCoroutine(GenericStatus status, string titleTag, string body, bool untranslated, bool cancelButton)
    {
        // Reset to failed first, so any exit other than Ok reports failure.
        status.ResetToFail();
        bool busy = true;
        var cancelAction = new System.Action(() =>
        {
            busy = false;
        });
        ShowInternal(titleTag, body, () =>
        {
            busy = false;
            status.Set(eGenericStatus.Success);
        },
        (!cancelButton) ? (null) : (cancelAction), untranslated);

        // Polled each frame until either button clears busy. If the dialog is never answered, this
        // never ends.
        while (busy)
        {
            yield return null;
        }
    }

    [DebugButton("Show Duplicate Name", new object[] { "TITLE", "BODY", null, null, true })]
    private static void ShowInternal(string title, string body, System.Action onDone, System.Action onCancel, bool untranslated)
    {
        var settings = new DialogBoxSettings
        {
            DisableAutoTranslate = true,
            Title = !untranslated ? title : Language.Get(title),
            Text = !untranslated ? body : Language.Get(body),
            OptionToTriggerOnBackButton = (int)eDialogBoxButton.Left,
            PrefabName = "DialogBox_Blank_Untranslated",
            UntranslatedAnalyticsText = title,
        };
        // Cancel is added before Ok, so when it is present it comes first in the button list.
        if (onCancel != null)
        {
            settings.AddButton(Language.Get("TEXT_CANCEL"), () =>
            {
                AudioManager.PlaySfx(SFX.UI.Back);
                onCancel?.Invoke();
            });
        }
        settings.AddButton(Language.Get("TEXT_OK"), () =>
        {
            AudioManager.PlaySfx(SFX.UI.Select);
            onDone?.Invoke();
        });
        UIScreen.ShowDialogBox(settings);
    }
}
