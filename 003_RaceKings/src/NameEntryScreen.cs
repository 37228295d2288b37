/*
 * Lets the player type a display name, keeps submit enabled only while the text passes
 * IsNameValid, then stores the name locally and sends it to the server. A submit and a valid
 * social sign-in name both go through SetUserName. SetUserName saves the profile, sets the
 * onboarding flag and sends a ChangeDisplayName request; the answer to that request sets the
 * shared static sync flag. OnContinue runs after a valid submit, so the caller decides what comes
 * next.
 */
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Core;
using System;
using GameSparks.Api.Responses;
using GameSparks.Api.Requests;

public class NameEntryScreen : UIScreen
{

    [SerializeField]
    UnityEngine.UI.InputField NameBox;

    [SerializeField]
    [KeyboardShortcut(KeyCode.Return)]
    UnityEngine.UI.Button SubmitButton;

    public Action OnContinue { get; set; }

    // The server has answered the name change.
    public bool SyncCompleted { get { return NameSynced; } }
    /// <summary>
    /// Static, so every instance and the static helpers share it. It is false from the moment a
    /// request is sent until a response arrives, and it turns true even when that response carries
    /// errors.
    /// </summary>
    static bool NameSynced;

    protected override void Start()
    {
        base.Start();
        NameBox.Select();
        NameBox.ActivateInputField();

        // When Testdroid.Enabled is set, the box is filled with a fixed name and submit is clicked
        // as soon as it can be, so the flow runs without input.
        if (Testdroid.Enabled)
        {
            NameBox.text = "Testdroid";
            Testdroid.ClickWhenPossible(SubmitButton);
        }
    }

    protected override void Update()
    {
        base.Update();
        // Checked every frame, so the button follows each keystroke; no warnings are logged here,
        // to avoid spamming the log.
        SubmitButton.interactable = IsNameValid(NameBox.text);
    }

    public void ContinueToScreenIfNameValid()
    {
        // The check is repeated with logging because the submit can also come from the Return
        // shortcut, not only the button.
        if (!IsNameValid(NameBox.text, true))
            return;

        SetUserName(NameBox.text);

        if(OnContinue != null)
            OnContinue();
    }

    public static bool UseSocialSigninName()
    {
        //If the player is logged into GameCenter or GooglePlayGameServices, use their name
        if (HutchSocial.Get.IsLoggedIn(HutchSocial.ESocialProvider.k_eGameCenter) ||
            HutchSocial.Get.IsLoggedIn(HutchSocial.ESocialProvider.k_eGooglePlayGameServices))
        {
            // Returns true only when one of the two providers is logged in and its name passes
            // validation; otherwise the caller still needs this screen.
            string name = HutchSocial.Get.PlayerUser.m_sName;
            if(IsNameValid(name, true))
            {
                NameEntryScreen.SetUserName(name);
                return true;
            }
        }

        return false;
    }

    public static bool IsNameValid(string name, bool logIfInvalid = false)
    {
        // A name must be non-empty, contain at least one non-whitespace character and be at most
        // 30 characters. The name is not trimmed: " a " passes, "   " fails, and a 31-character
        // name fails.
        if (string.IsNullOrEmpty(name))
        {
            if (logIfInvalid)
                Debug.LogWarning("Name not valid because it's EMPTY or null!");
            return false;
        }
            
        bool justWhiteSpace = true;
        foreach(char c in name)
        {
            if(!char.IsWhiteSpace(c))
            {
                justWhiteSpace = false;
                break;
            }
        }

        if(justWhiteSpace)
        {
            if (logIfInvalid)
                Debug.LogWarning("Name not valid because it's entirely whitespace!");
            return false;
        }

        if (name.Length > 30)
        {
            if (logIfInvalid)
                Debug.LogWarning("Name not valid because it's WAYYY too long!");
            return false;
        }

        return true;
    }


    static void SetUserName(string name)
    {
        // The profile is saved locally before the server call, so the chosen name persists even if
        // the request fails.
        var profile = ProfileManager.PlayerProfile;
        profile.PlayerName = name;
        profile.Save();

        NameSynced = false;
        // The name is read back from the profile just assigned. On success the display name is
        // updated from the response's ScriptData, which may differ from what was sent.
        ProfileManager.Request("ChangeDisplayName", false, new string[] { ProfileManager.PlayerProfile.PlayerName })
            .LogResponse((response) =>
            {
                NameSynced = true;
                if (response.HasErrors)
                    Debug.LogError(Topic.Session, "Couldn't update display name because: " + response.Errors);
                else
                    ProfileManager.UpdateDisplayName(response.ScriptData);

            });
        // Set immediately, without waiting for the server answer, so onboarding moves on
        // regardless of the request outcome.
        profile.SetOnboardingFlag(eOnboardingFlag.ChosenName);
    }

}
