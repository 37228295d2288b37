using UnityEngine;
using UnityEngine.UI;

public class TeamLeaderboardEntry : MonoBehaviour
{
    public Canvas Canvas;   // We want to stick this above the list if we're at position 1 for the bevel effect
    public Image Background;
    public Text Position;
    public Text TeamName;
    public Text MemberCount;
    public Text TeamPoints;

    public Image BottomGradient;
    public Image TopGradient;

    public Sprite TopBanner;
    public GameObject MyTeamHighlight;
    public Sprite LightBanner, DarkBanner;

    public Vector2 LeaderBGOffsetMax;
    public Vector2 LeaderBGOffsetMin;

    public Color MyTeamTextColour;
    public Color MyTeamShadowColour;

    /// <summary>
    /// Displays this entry as highlighted.
    /// This is used to highlight the entry that is the current player's team.
    /// </summary>
    public void DisplayAsMyTeam()
    {
        // Only turns the my-team look on. Nothing here turns it off, so a reused entry would keep
        // it.
        MyTeamHighlight.SetActive(true);
        Position.color = MyTeamTextColour;
        TeamName.color = MyTeamTextColour;
        MemberCount.color = MyTeamTextColour;
        TeamPoints.color = MyTeamTextColour;

        // Each of the four texts must carry a Shadow component. Without one, GetComponent returns
        // null and setting effectColor throws.
        Position.transform.GetComponent<Shadow>().effectColor = MyTeamShadowColour;
        TeamName.transform.GetComponent<Shadow>().effectColor = MyTeamShadowColour;
        MemberCount.transform.GetComponent<Shadow>().effectColor = MyTeamShadowColour;
        TeamPoints.transform.GetComponent<Shadow>().effectColor = MyTeamShadowColour;
    }
}
