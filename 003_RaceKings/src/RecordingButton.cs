/*
 * Drives a screen-capture toggle button: a press stops the active recording or broadcast, or, when
 * idle, opens a popup offering record, broadcast, photo or cancel. State lives in static flags so
 * the static result handlers can change it and refresh the shared Instance's icons and label
 * through UpdateButtonUI. When a recording stops, a coroutine waits for the capture service to
 * finish, then retries the preview call each frame until it succeeds. In device builds, Update
 * disables the button while a session is flagged but not yet confirmed by the service, and while a
 * preview is awaited.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RecordingButton : MonoBehaviour
{
    /// <summary>
    /// Caps the per-frame preview retries in PreviewRecording, so at most 200 frames are spent
    /// waiting for the video to become available.
    /// </summary>
    const int MaxPreviewAttempts = 200;

    [SerializeField] private Button Button;
    [SerializeField] private Text Text;

    [SerializeField] private GameObject StartIcon;
    [SerializeField] private CanvasGroup StartIconCanvasGroup;
    [SerializeField] private GameObject StopIcon;
    [SerializeField] private CanvasGroup StopIconCanvasGroup;

    [SerializeField] private GameObject Popup;
    [SerializeField] private GameObject PopupRecord;
    [SerializeField] private GameObject PopupBroadcast;

    static RecordingButton Instance = null;

    static bool CallbacksInitialised = false;

    /// <summary>
    /// Set as soon as the user picks an option, before the service confirms anything; the
    /// start-failure handlers clear them again.
    /// </summary>
    static bool IsRecording = false;
    static bool IsBroadcasting = false;

    /// <summary>
    /// PreviewPending hands a preview request from OnRecordingStop to the next Update, which starts
    /// the coroutine; WaitingForPreview stays true for the coroutine's whole run and keeps the
    /// button disabled.
    /// </summary>
    static bool PreviewPending = false;
    static bool WaitingForPreview = false;

    bool RecordingSupported = false;
    bool BroadcastingSupported = false;

    private void Awake()
    {
        // Starts hidden, with the popup closed and the button object itself inactive.
        Popup.SetActive(false);
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        // Clears the static reference so later static callbacks skip UI updates instead of
        // touching a destroyed object.
        Instance = null;
    }

    /// <summary>
    /// Recording is checked before broadcasting; with neither flag set, only the start icon shows
    /// and the label is hidden.
    /// </summary>
    static void UpdateButtonUI()
    {
        if (Instance == null)
        {
            return;
        }

        if (IsRecording)
        {
            Instance.StartIcon.SetActive(false);
            Instance.StopIcon.SetActive(true);
            Instance.Text.gameObject.SetActive(true);
            Instance.Text.text = Language.Get("TEXT_HUB_SCREEN_STOP_RECORDING");
        }
        else if (IsBroadcasting)
        {
            Instance.StartIcon.SetActive(false);
            Instance.StopIcon.SetActive(true);
            Instance.Text.gameObject.SetActive(true);
            Instance.Text.text = Language.Get("TEXT_HUB_SCREEN_STOP_BROADCASTING");
        }
        else
        {
            Instance.StartIcon.SetActive(true);
            Instance.StopIcon.SetActive(false);
            Instance.Text.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        if (PreviewPending)
        {
            // Cleared before starting, so each request launches the coroutine only once.
            PreviewPending = false;

            CoroutineHelper.StartCoroutine(PreviewRecording());
        }

        // In the editor the service is not queried, and the button's interactable state and stop
        // icon alpha are left as they are.
        if (!Application.isEditor)
        {
            bool Interactable = true;

            // Right after a start press the flag is already true while the service may not report
            // recording yet, so the button stays disabled until it does.
            if (IsRecording && !HutchSingleton<HutchBroadcast>.Get.IsRecording(HutchBroadcast.EBroadcastProvider.k_eAll))
            {
                Interactable = false;
            }

            if (IsBroadcasting && !HutchSingleton<HutchBroadcast>.Get.IsBroadcasting(HutchBroadcast.EBroadcastProvider.k_eAll))
            {
                Interactable = false;
            }

            if (WaitingForPreview)
            {
                Interactable = false;
            }

            Button.interactable = Interactable;

            // A disabled button dims the stop icon to 75% opacity.
            StopIconCanvasGroup.alpha = Interactable ? 1.0f : 0.75f;
        }
    }

    /// <summary>
    /// Stopping here clears the flag at once and starts the preview directly, so OnRecordingStop
    /// then finds IsRecording false and does not queue a second preview.
    /// </summary>
    public void UI_RecordButtonPressed()
    {
        if (IsRecording)
        {
            if (!Application.isEditor)
            {
                HutchSingleton<HutchBroadcast>.Get.StopRecording(false, HutchBroadcast.EBroadcastProvider.k_eAll);
            }

            IsRecording = false;

            CoroutineHelper.StartCoroutine(PreviewRecording());
        }
        else if (IsBroadcasting)
        {
            if (!Application.isEditor)
            {
                HutchSingleton<HutchBroadcast>.Get.StopBroadcast(HutchBroadcast.EBroadcastProvider.k_eAll);
            }

            IsBroadcasting = false;

            UpdateButtonUI();
        }
        else
        {
            // Idle case: the choice popup opens and the start icon is hidden behind it; cancelling
            // restores it through UpdateButtonUI.
            Popup.SetActive(true);
            StartIcon.SetActive(false);
        }
    }

    public void UI_PopupRecord()
    {
        Popup.SetActive(false);

        // The flag and UI switch to the stop state before the start call; OnRecordingStart rolls
        // them back if starting fails.
        IsRecording = true;

        UpdateButtonUI();

        if (!Application.isEditor)
        {
            // The network overlay stays off until a start handler re-enables it one second after
            // its result.
            SimpleSingleton<NetworkOverlay>.Instance.Enabled = false;

            HutchSingleton<HutchBroadcast>.Get.StartRecording(false, HutchBroadcast.EBroadcastProvider.k_eAll);
        }
        else
        {
            // In the editor nothing is recorded; RecordError.None is not UserDeclined, so the
            // recording error text is shown.
            ShowError(HutchBroadcast.RecordError.None, false);
        }
    }

    public void UI_PopupBroadcast()
    {
        Popup.SetActive(false);

        IsBroadcasting = true;

        UpdateButtonUI();

        if (!Application.isEditor)
        {
            SimpleSingleton<NetworkOverlay>.Instance.Enabled = false;

            // Broadcasting begins through the service's own UI rather than a direct start call;
            // OnBroadcastUIComplete receives its result.
            HutchSingleton<HutchBroadcast>.Get.ShowBroadcastUI(true, HutchBroadcast.EBroadcastProvider.k_eAll);
        }
        else
        {
            ShowError(HutchBroadcast.RecordError.None, true);
        }
    }

    public void UI_PopupPhoto()
    {
        Popup.SetActive(false);
        UpdateButtonUI();

        ScreenManager.NewScreen<HubScreenPhoto>();
    }

    public void UI_PopupCancel()
    {
        Popup.SetActive(false);

        // Restores the start icon that was hidden when the popup opened.
        UpdateButtonUI();
    }

    static IEnumerator<YieldInstruction> PreviewRecording()
    {
        WaitingForPreview = true;

        HutchBroadcast Broadcast = HutchSingleton<HutchBroadcast>.Get;

        // No preview is attempted until the service stops reporting an active recording.
        while (Broadcast.IsRecording(HutchBroadcast.EBroadcastProvider.k_eAll))
        {
            yield return null;
        }

        int Attempt = 0;

        while (Attempt < MaxPreviewAttempts)
        {
            ++Attempt;

            try
            {
                // Success leaves the loop at once; a "No recording available" error whose type is
                // exactly Exception is swallowed and retried next frame, while any other exception
                // is logged and ends the attempts.
                Broadcast.PreviewRecording(HutchBroadcast.EBroadcastProvider.k_eAll);
                break;
            }
            catch (Exception E)
            {
                //ignore this specific exception, it's just saying that we're attempting to preview before the video is ready.
                if (E.GetType() == typeof(Exception) && E.Message == "No recording available")
                {
                }
                else
                {
                    Debug.LogException(Topic.Games, E, "trying to preview screen recording");
                    break;
                }
            }

            yield return null;
        }

        // Reached after success, a logged failure or 200 failed attempts; the button becomes
        // usable again and its UI is refreshed.
        WaitingForPreview = false;

        UpdateButtonUI();
    }

    /// <summary>
    /// The overlay comes back one second after the result whether or not the start worked; on
    /// failure the recording state is reset and the error shown.
    /// </summary>
    static void OnRecordingStart(bool success, HutchBroadcast.RecordError error)
    {
        DeferredAction.Invoke(1.0f, () => SimpleSingleton<NetworkOverlay>.Instance.Enabled = true);

        if (!success)
        {
            Debug.LogError(Topic.Games, "ReplayKit recording failed to start: {0}", error);

            IsRecording = false;

            UpdateButtonUI();

            ShowError(error, false);
        }
    }

    /// <summary>
    /// Only a recording still flagged active queues a preview, which Update then starts; a stop
    /// made by the button has already cleared the flag.
    /// </summary>
    static void OnRecordingStop(bool success, HutchBroadcast.RecordError error)
    {
        if (success)
        {
            if (IsRecording)
            {
                IsRecording = false;

                PreviewPending = true;
            }
        }
        else
        {
            Debug.LogError(Topic.Games, "ReplayKit recording failed to stop: {0}", error);

            ShowError(error, false);
        }
    }

    /// <summary>
    /// Failure reverts the broadcasting state that UI_PopupBroadcast set before the service
    /// answered.
    /// </summary>
    static void OnBroadcastStart(bool success, HutchBroadcast.RecordError error)
    {
        if (!success)
        {
            Debug.LogError(Topic.Games, "ReplayKit broadcast failed to start: {0}", error);

            IsBroadcasting = false;

            UpdateButtonUI();

            ShowError(error, true);
        }
    }

    static void OnBroadcastStop(bool success, HutchBroadcast.RecordError error)
    {
        if (success)
        {
            if (IsBroadcasting)
            {
                IsBroadcasting = false;

                UpdateButtonUI();
            }
        }
        else
        {
            Debug.LogError(Topic.Games, "ReplayKit broadcast failed to stop: {0}", error);

            ShowError(error, true);
        }
    }

    /// <summary>
    /// Restores the overlay after one second and, on failure, reverts the broadcasting state, as
    /// OnRecordingStart does for recording.
    /// </summary>
    static void OnBroadcastUIComplete(bool success, HutchBroadcast.RecordError error)
    {
        DeferredAction.Invoke(1.0f, () => SimpleSingleton<NetworkOverlay>.Instance.Enabled = true);

        if (!success)
        {
            Debug.LogError(Topic.Games, "ReplayKit broadcast UI failed to complete: {0}", error);

            IsBroadcasting = false;

            UpdateButtonUI();

            ShowError(error, true);
        }
    }

    static void ShowError(HutchBroadcast.RecordError error, bool broadcasting)
    {
        // A request the user declined shows nothing; every other error, None included, is inserted
        // into the localized recording or broadcasting error text.
        if (error == HutchBroadcast.RecordError.UserDeclined)
        {
            //user-initiated actions shouldn't generate a potentially obscure error message.
        }
        else
        {
            string ErrorStr = string.Format(Language.Get(broadcasting ? "TEXT_HUB_SCREEN_BROADCASTING_ERROR" : "TEXT_HUB_SCREEN_RECORDING_ERROR"), error.ToString());

            ReplayKitOverlay.ShowError(ErrorStr);
        }
    }

    /// <summary>
    /// Returns false when no instance exists, so callers need no null check.
    /// </summary>
    public static bool PopupEnabled()
    {
        return Instance != null && Instance.Popup.activeSelf;
    }

	static void OnShowPreview(bool showingPreview)
	{
		// Music and effects are muted while a preview shows; OnPreviewFinished turns both on
		// again, whatever they were before.
		if (showingPreview)
		{
			AudioManager.MusicEnabled = false;
			AudioManager.SfxEnabled = false;
		}
	}

    static void OnPreviewFinished(List<string> activitiesUsed)
    {
		AudioManager.MusicEnabled = true;
		AudioManager.SfxEnabled = true;
    }
}
