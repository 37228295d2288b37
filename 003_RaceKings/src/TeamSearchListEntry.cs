/*
 * One row of team search results: pressing join passes the row's FoundTeam to JoinButtonCallback,
 * and the join button is hidden every frame while the player is already a team member.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class TeamSearchListEntry : MonoBehaviour
{
    public Image Background;
    public Text Position;
    public Text TeamName;
    public Text MemberCount;
    public Text TeamPoints;
    public Button JoinButton;

    public Sprite LightBanner, DarkBanner;
    
    [HideInInspector]
    public FoundTeam Team;

    public Action<FoundTeam> JoinButtonCallback;

    public void UI_Selected()
    {
        JoinButtonCallback(Team);
    }

    public void Update()
    {
        JoinButton.gameObject.SetActive(!TeamManager.IsTeamMember);
    }
}
