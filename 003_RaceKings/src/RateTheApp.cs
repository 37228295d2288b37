/*
 * Shows a "rate the app" prompt at most MaxViews times, and only after the player's rank passes a
 * check. ShowDialog counts and saves the view first, then waits until no dialog box is the top
 * screen before showing the first question. Answering yes leads to a second dialog that can open
 * the store page. Answering no leads to a dialog that offers the FAQ. Each follow-up is started as
 * its own coroutine from a button callback and waits for dialog boxes to clear before it shows.
 */
using UnityEngine;
using System.Collections;

public static class RateTheApp
{
    /// <summary>
    /// ShowDialog exits once RateTheAppCount reaches this, so with 3 the fourth and later calls
    /// show nothing.
    /// </summary>
    static int MaxViews = 3;
    
    static DialogBoxSettings GetDialogSettings(string tag)
    {
        DialogBoxSettings settings = new DialogBoxSettings();
        
        settings.DisableAutoTranslate = true;

        settings.Title = "RACE KINGS";
        // The back button maps to option 0, and every dialog here adds its declining button first.
        settings.OptionToTriggerOnBackButton = 0;
        settings.PrefabName = "DialogBox_Blank";
        settings.Text = Language.Get(tag);
        // The player sees the translated text, while analytics receives the raw tag.
        settings.UntranslatedAnalyticsText = tag;

        return settings;
    }    
    
    static string AppStoreURL = "market://details?id=com.hutchgames.racingnext";
    
    public static IEnumerator ShowDialog()
    {
        // Don't show if haven't reached the required Rank
        if(!ProfileManager.PlayerProfile.Rank.GreaterThan(2, 1))
            yield break;
    
        // Want to hit this element because we are setting MaxViews
        if(ProfileManager.PlayerProfile.RateTheAppCount >= MaxViews)    
            yield break;

        // Count this view
        ProfileManager.PlayerProfile.RateTheAppCount++;
        // The view is saved before the dialog appears, so it counts even if the dialog is never
        // shown or answered.
        ProfileManager.Save();

        // Wait for other dialogs to go away
        while((ScreenManager.TopScreen is DialogBox))
                yield return null;

        DialogBoxSettings settings = GetDialogSettings("TEXT_RATE_APP_POPUP1");
        
        settings.AddButton("TEXT_NO", delegate() {
            AudioManager.PlaySfx(SFX.UI.Back);
            // The new coroutine first waits until no dialog box is on top, then shows its own
            // dialog.
            CoroutineHelper.StartCoroutine(ShowVisitHelpshiftDialog());                
        }, true);
        
        settings.AddButton("TEXT_YES", delegate() {
            AudioManager.PlaySfx(SFX.UI.Select);
            CoroutineHelper.StartCoroutine(ShowRateDialog2());
        }, true);
        
        UIScreen.ShowDialogBox(settings);       
    }
    
    private static IEnumerator ShowRateDialog2()
    {
        // Wait for other dialogs to go away
        while((ScreenManager.TopScreen is DialogBox))
            yield return null;
        
        DialogBoxSettings settings = GetDialogSettings("TEXT_RATE_APP_POPUP2");
        
        settings.AddButton("TEXT_NO_THANKS", delegate() {
            AudioManager.PlaySfx(SFX.UI.Back);          
        }, true);       
        
        settings.AddButton("TEXT_OK", delegate() {
            AudioManager.PlaySfx(SFX.UI.Select);
            Application.OpenURL(AppStoreURL);
            // Forcing the count to MaxViews makes every later ShowDialog call return before
            // prompting.
            ProfileManager.PlayerProfile.RateTheAppCount = MaxViews;
            ProfileManager.Save();
        }, true);                       
        
        UIScreen.ShowDialogBox(settings);           
    }
    
    private static IEnumerator ShowVisitHelpshiftDialog()
    {
        // Wait for other dialogs to go away
        while((ScreenManager.TopScreen is DialogBox))
            yield return null;

        DialogBoxSettings settings = GetDialogSettings("TEXT_RATE_APP_POPUP3");

        settings.AddButton("TEXT_NO_THANKS", delegate() {
            AudioManager.PlaySfx(SFX.UI.Back);
        }, true);

        settings.AddButton("TEXT_OK", delegate() {
            AudioManager.PlaySfx(SFX.UI.Select);
            HutchSingleton<HutchSupport>.Get.ShowFAQ();
        }, true);

        UIScreen.ShowDialogBox(settings);
    }
    
    
}
