/*
 * Shows winner and loser names, avatars and race times, then counts the times up. Init cleans the
 * raw times through RaceTimeCleaner and assigns player or opponent to each side by localPlayerWon.
 * It stores WinnerTime and LoserTime and sets each time text to zero or "DNF". Run reads those
 * stored times, so calling it without Init animates nothing. A split time is shown only when both
 * times are positive.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ResultsScreenTimeBlock : ResultsScreenBlock
{
    [SerializeField]
    private Text WinnerNameText;

    [SerializeField]
    private Text WinnerTimeText;

    [SerializeField]
    private Text WinnerSplitTimeText;

    [SerializeField]
    private Image WinnerProfilePic;

    [SerializeField]
    private Text LoserNameText;

    [SerializeField]
    private Text LoserTimeText;

    [SerializeField]
    private Image LoserProfilePic;

    [SerializeField]
    private Color PlayerColour;

    [SerializeField]
    private Color OpponentColour;

    private float WinnerTime;
    private float LoserTime;

    private string GetFormat()
    {
        // Builds "F3", three decimal places, shared by Init's placeholder text and Run's
        // animation.
        return "F" + 3.ToString();
    }

    public void Init(bool localPlayerWon, float playerTime, float opponentTime)
    {
        if (playerTime <= 0 && opponentTime <= 0)
        {
            // Only logs; execution continues, and both sides then show "DNF" if the cleaned times
            // stay non-positive.
            Debug.LogError("both local and remote players have invalid race times. Local: {0}: Remote: {1}", playerTime, opponentTime);
        }

        // Displayed times come from the cleaned values; the raw ones are only logged below.
        RaceTimeCleaner.CleanRaceTime times = RaceTimeCleaner.Clean(localPlayerWon, playerTime, opponentTime);

        Debug.LogWarning(Topic.Telemetry, "player time: [{0:F3}], rival time: [{1:F3}]", playerTime, opponentTime);

        PlayerProfile playerProfile = ProfileManager.PlayerProfile;

        if (localPlayerWon == true)
        {
            WinnerNameText.text = "#1 " + Language.Get("TEXT_RESULTS_SCREEN_YOU").ToUpper();
            WinnerNameText.color = PlayerColour;
            LoserNameText.text = "#2 " + RaceInfo.OpponentName.ToUpperInvariant(); 
            LoserNameText.color = OpponentColour;

            if (SocialManager.Get.PlayerFacebookSprite != null || playerProfile.AvatarID > 0)
            {
                // The social sprite takes precedence; otherwise "avatar_<ID>" is loaded from
                // Resources. With neither, the prefab's sprite stays.
                WinnerProfilePic.sprite = SocialManager.Get.PlayerFacebookSprite ?? Resources.Load<Sprite>("avatar_" + playerProfile.AvatarID);
            }

            if (SocialManager.Get.OpponentFacebookSprite != null || RaceInfo.OpponentAvatarID > 0)
            {
                LoserProfilePic.sprite = SocialManager.Get.OpponentFacebookSprite ?? Resources.Load<Sprite>("avatar_" + RaceInfo.OpponentAvatarID);
            }

            WinnerTime = times.PlayerTime;
            LoserTime = times.OpponentTime;
        }
        else
        {
            WinnerNameText.text = "#1 " + RaceInfo.OpponentName.ToUpperInvariant();
            WinnerNameText.color = OpponentColour;
            LoserNameText.text = "#2 " + Language.Get("TEXT_RESULTS_SCREEN_YOU").ToUpper();
            LoserNameText.color = PlayerColour;

            if (SocialManager.Get.OpponentFacebookSprite != null || RaceInfo.OpponentAvatarID > 0)
            {
                WinnerProfilePic.sprite = SocialManager.Get.OpponentFacebookSprite ?? Resources.Load<Sprite>("avatar_" + RaceInfo.OpponentAvatarID);
            }

            if (SocialManager.Get.PlayerFacebookSprite != null || playerProfile.AvatarID > 0)
            {
                LoserProfilePic.sprite = SocialManager.Get.PlayerFacebookSprite ?? Resources.Load<Sprite>("avatar_" + playerProfile.AvatarID);
            }

            WinnerTime = times.OpponentTime;
            LoserTime = times.PlayerTime;
        }

        string format = GetFormat(); 
        // A positive time starts at "0.000" for Run to count up from; zero or less shows "DNF".
        WinnerTimeText.text = (WinnerTime > 0) ? 0.ToString(format) : "DNF";
        WinnerSplitTimeText.gameObject.SetActive(WinnerTime > 0 && LoserTime > 0);
        LoserTimeText.text = LoserTime > 0 ? 0.ToString(format) : "DNF";
    }

    public override IEnumerator Run()
    {
        string format = GetFormat();
        if (WinnerTime > 0)
        {
            WinnerTimeText.BeginAccumulationAnimation(string.Empty, 0, WinnerTime, 1, false, format);
        }
        if(LoserTime > 0)
        {
            LoserTimeText.BeginAccumulationAnimation(string.Empty, 0, LoserTime, 1, false, format);
        }
        if(WinnerTime > 0 && LoserTime > 0)
        {
            // Split is winner minus loser, so it is negative when the winner is faster, e.g.
            // 10.250 - 11.000 = -0.750.
            WinnerSplitTimeText.BeginAccumulationAnimation(string.Empty, 0, (WinnerTime - LoserTime), 1, false, format);
        }
        yield return new WaitForSeconds(2);     // 1 sec of accumulation, and 1 to read
    }
}
