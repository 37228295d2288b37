/*
 * End-of-tutorial screen. Continue fades the race audio and starts a static coroutine through
 * CoroutineHelper. That coroutine waits for the name entry screen's sync to finish and logs a
 * tutorial-complete event with the initial and final skill. It then opens the event feed and
 * removes the name entry screen. The Continuing flag turns repeated presses into no-ops.
 */
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api.Requests;

public class TutorialCompleteScreen : UIScreen
{
    /// <summary>
    /// Sent as the initial skill in the completion event; it is 0 if never assigned.
    /// </summary>
    public static float FtueInitialSkill = 0;
    
    [SerializeField, KeyboardShortcut(KeyCode.Return)]
    public Button ContinueButton;

    private bool Continuing = false;

    protected override void Start()
    {
        base.Start();
        Testdroid.ClickWhenPossible(ContinueButton);
    }

    //UIEvent
    public void UI_Continue()
    {
        if (!Continuing)
        {
            // Set before anything else, so a second press while waiting on sync starts no second
            // coroutine.
            Continuing = true;
            AudioManager.FadeRaceSfx(AudioFadeType.Out);
            CoroutineHelper.StartCoroutine(WaitForNetworkSyncThenGoToFTUERace());
        }
    }

    private static System.Collections.IEnumerator WaitForNetworkSyncThenGoToFTUERace()
    {
        NameEntryScreen nameEntryScreen = ScreenManager.FindScreen<NameEntryScreen>();
        UnityEngine.Assertions.Assert.IsNotNull(nameEntryScreen);
        // Waits, one frame at a time, until the name entry screen reports its sync completed; the
        // assert above requires that screen to exist.
        yield return new UnityEngine.WaitUntil(() => nameEntryScreen.SyncCompleted);

        LogEventRequest request = HutchSingleton<HutchGS>.Get.CreateLogEventRequest(EventIds.DRIVENOW_PARTY_TUTORIAL_COMPLETE);
        // The final skill is rounded to three decimals before sending: 0.123456 becomes 0.123.
        request.SetEventAttribute(RequestParamIds.DRIVENOW_FINAL_SKILL, (float)System.Math.Round(SimpleSingleton<SessionManager>.Instance.GetSkill(UpdateSkillRequest.SkillType.Current, false), 3));
        request.SetEventAttribute(RequestParamIds.DRIVENOW_INITIAL_SKILL, FtueInitialSkill);
        // The response handler applies the returned skill stats. Navigation below does not wait
        // for it.
        request.Send((response =>
        {
            SimpleSingleton<SessionManager>.Instance.SetCurrentSkillStatsFromResponse(response);
        }));

        // Move to the main menu.
        ScreenManager.NewScreen<EventFeedScreen>();
        ScreenManager.RemoveScreen(nameEntryScreen);
    }
}
