/*
 * Drives a team screen panel that shows the player's team or a no-team, loading or error section,
 * and lets the team admin edit the message, change the password, kick members or hand over admin.
 * Refresh starts the PopulateTeamInfo coroutine, which asks TeamManager for the team, the member
 * leaderboard and the global teams leaderboard, then rebuilds the member rows through
 * UpdateMemberList and AddToUIList. Update runs every frame: it shows only the section in
 * ActiveSection, queues a refresh after 180 seconds, and reacts when membership changes elsewhere.
 * The Refreshing and RefreshQueued flags ensure one population runs at a time and that a refresh
 * asked for while the panel is hidden runs once it is visible again. The dialog handlers copy the
 * selected member, call TeamManager, and then patch the member list or refresh it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manages the my team panel, which shows the team info and the team members leaderboard.
/// Admins can edit the team message and change the team password, as well as kick members and make another member admin.
/// </summary>
public partial class MyTeamPanel : TabbedLayoutGroupPanel
{
    [SerializeField]
    private GameObject LoadingSection;

    [SerializeField]
    private GameObject ErrorSection;

    [SerializeField]
    private GameObject NoTeamSection;

    [SerializeField]
    private GameObject TeamInfoSection;

    [SerializeField]
    private Text TeamName;

    [SerializeField]
    private Text TeamPoints;

    [SerializeField]
    private Text Position;

    [SerializeField]
    private Button EditTeamMessageButton;

    [SerializeField]
    private InputField TeamMessageInputField;

    [SerializeField]
    private Text TeamMessage;

    [SerializeField]
    private Text MemberCount;

    /// <summary>
    /// Only one of the two lock switch buttons is active at a time; UpdateLockSwitch picks it from
    /// the team's Locked flag.
    /// </summary>
    [SerializeField]
    private Button TeamLockSwitchUnlocked;

    [SerializeField]
    private Button TeamLockSwitchLocked;

    [SerializeField]
    private Text TeamLockStatus;

    [SerializeField]
    private Button ChangePasswordButton;

    [SerializeField]
    private Button KickMemberButton;

    [SerializeField]
    private Button MakeAdminButton;

    [SerializeField]
    private RectTransform MemberLeaderboard;

    /// <summary>
    /// Inactive prototype row; each member row is a clone of it, and it is deactivated again every
    /// frame so it never shows as a row itself.
    /// </summary>
    [SerializeField]
    private TeamMemberListEntry MemberListEntryTemplate;

    /// <summary>
    /// The rows currently built under MemberLeaderboard; ClearMemberList creates it on first use
    /// and destroys its rows before each rebuild.
    /// </summary>
    private List<TeamMemberListEntry> MemberList;

    /// <summary>
    /// Set by tapping a row, which only admins can do; the kick and make admin dialogs read its
    /// name and id, and it is cleared after a successful kick or admin change.
    /// </summary>
    private TeamMemberBasics SelectedMember;

    /// <summary>
    /// True only from opening the message editor until the next Update, so that Update does not end
    /// the edit in the same frame it began.
    /// </summary>
    private bool TeamMessageInputJustFocused;

    private enum Section
    {
        Loading,
        Error,
        NoTeam,
        TeamInfo
    }

    /// <summary>
    /// Starts as Loading, the enum's first value; Update and Focused copy it to the section
    /// objects.
    /// </summary>
    private Section ActiveSection;

    /// <summary>
    /// Set when a refresh is wanted but can't start yet (panel inactive, interrupted, stale data,
    /// or membership gained); Update and Focused turn it into a Refresh call.
    /// </summary>
    private bool RefreshQueued;
    /// <summary>
    /// True while PopulateTeamInfo is running, so Refresh starts no second coroutine and Update
    /// skips its stale and membership checks.
    /// </summary>
    private bool Refreshing;
    /// <summary>
    /// UTC time the last population finished; Update compares it with now for the 180 second
    /// refresh.
    /// </summary>
    private DateTime LastRefresh;
    private Coroutine PopulateTeamInfoRoutine;

    /// <summary>
    /// The template and the message input field are hidden before the first frame, and the first
    /// refresh starts here or is queued if the object is not yet active.
    /// </summary>
    void Awake()
    {
        MemberListEntryTemplate.gameObject.SetActive(false);
        TeamMessageInputField.gameObject.SetActive(false);
        UpdateSectionVisibility();
        Refresh();
    }

    public void SetTeamMessage(string teamMessage)
    {
        // A null message shows as an empty string.
        TeamMessage.text = teamMessage ?? string.Empty;
    }

    /// <summary>
    /// Losing focus mid-refresh stops the population coroutine and queues a new refresh, so the
    /// data is fetched again in full on the next focus instead of being left half applied.
    /// </summary>
    public override void Focused(bool focused, int tabIndex)
    {
        base.Focused(focused, tabIndex);
        UpdateSectionVisibility();
        if (focused && RefreshQueued)
        {
            Refresh();
        }
        if (!focused && Refreshing)
        {
            if (PopulateTeamInfoRoutine != null)
            {
                StopCoroutine(PopulateTeamInfoRoutine);
            }
            Refreshing = false;
            RefreshQueued = true;
        }
    }

    /// <summary>
    /// Does nothing while a population is running; if the component is inactive a coroutine can't
    /// be started, so the request is queued until Update or Focused sees it.
    /// </summary>
    public override void Refresh()
    {
        base.Refresh();
        if (!Refreshing)
        {
            if (isActiveAndEnabled)
            {
                PopulateTeamInfoRoutine = StartCoroutine(PopulateTeamInfo());
            }
            else
            {
                RefreshQueued = true;
            }
        }
    }

    //We want to be up to date always because it's a scrolling leaderboard thus we are periodically checking to see if we have updated data
    void Update()
    {
        MemberListEntryTemplate.gameObject.SetActive(false);
        UpdateSectionVisibility();

        // Kick and make admin need a selected member who is not the local player; the buttons are
        // only visible for admins anyway.
        var enableMemberMoreButtons = SelectedMember != null && SelectedMember.UserId != ProfileManager.PlayerProfile.UserID;
        MakeAdminButton.interactable = enableMemberMoreButtons;
        KickMemberButton.interactable = enableMemberMoreButtons;

        // Stale and membership checks wait while a population is in flight, as that will set
        // ActiveSection and LastRefresh itself.
        if (!Refreshing)
        {
            var timeSinceLastRefresh = DateTime.UtcNow - LastRefresh;
            if (timeSinceLastRefresh.TotalSeconds >= 180)
            {
                RefreshQueued = true;
            }

            CheckTeamMembership();
        }

        // Refresh clears nothing itself; the flag is reset when PopulateTeamInfo starts, so while
        // Refreshing stays true this call is ignored each frame.
        if (RefreshQueued)
        {
            Refresh();
        }

        //HACK: For some reason disabling the input field after the first Update() call sets the OnEndEdit (unfocus) one frame too. Skip the first Update() call.
        if (TeamMessageInputJustFocused)
        {
            TeamMessageInputJustFocused = false;
        }
        //Handle case where while editing team message field and mouse clicks outside the input field but doesn't unfocus the input field.
        else if (!TeamMessageInputField.isFocused && TeamMessageInputField.gameObject.activeSelf)
        {
            TeamMessageInputField.DeactivateInputField();
            TeamMessageInputField.onEndEdit.Invoke(string.Empty);
        }
    }

    /// <summary>
    /// Compares TeamManager's membership flag with what the panel shows, without a network call:
    /// joining while No Team is shown queues a full refresh, while leaving is handled at once by
    /// dropping the rows and showing No Team.
    /// </summary>
    private void CheckTeamMembership()
    {
        if (TeamManager.IsTeamMember)
        {
            if (ActiveSection == Section.NoTeam)
            {
                RefreshQueued = true;
            }
        }
        else
        {
            if (ActiveSection == Section.TeamInfo)
            {
                ClearMemberList();
                ActiveSection = Section.NoTeam;
            }
        }
    }

    /// <summary>
    /// Exactly one section object is active, the one matching ActiveSection.
    /// </summary>
    private void UpdateSectionVisibility()
    {
        LoadingSection.SetActive(ActiveSection == Section.Loading);
        ErrorSection.SetActive(ActiveSection == Section.Error);
        NoTeamSection.SetActive(ActiveSection == Section.NoTeam);
        TeamInfoSection.SetActive(ActiveSection == Section.TeamInfo);
    }

    private void UpdateLockSwitch(bool unlocked)
    {
        TeamLockSwitchUnlocked.gameObject.SetActive(unlocked);
        TeamLockSwitchLocked.gameObject.SetActive(!unlocked);
        TeamLockStatus.text = !unlocked ? Language.Get("TEXT_TEAMS_LOCKED") : Language.Get("TEXT_TEAMS_UNLOCKED");
    }

    /// <summary>
    /// The whole fetch and fill for the team view: a refresh of a team already on screen keeps the
    /// old content visible instead of flashing the loading section.
    /// </summary>
    private IEnumerator PopulateTeamInfo()
    {
        if (ActiveSection != Section.TeamInfo)
        {
            ActiveSection = Section.Loading;
        }

        RefreshQueued = false;
        Refreshing = true;
        var teamQueryResult = new TeamManager.TeamResult();
        // Also refreshes TeamManager's membership state, which the IsTeamMember check below relies
        // on.
        yield return TeamManager.GetMyTeamAndGlobalConfig(teamQueryResult);

        var success = true;
        // A failed team query only marks failure; the leaderboard queries still run if the player
        // is a member, and the section then becomes Error.
        if (!teamQueryResult.Success || teamQueryResult.Team == null)
        {
            Debug.LogWarning(Topic.SocialSystem, "Team query failed: Success: {0}.{1} Error: {2}",
                teamQueryResult.Success, teamQueryResult.Team != null ? string.Empty : " Team is null?!", teamQueryResult.Error);
            success = false;
        }

        if (TeamManager.IsTeamMember)
        {
            var teamLeaderboardQueryResult = new TeamManager.TeamLeaderboardResult();
            // Per member scores for the player's own team, used to build and order the rows.
            yield return CoroutineHelper.StartCoroutine(TeamManager.GetMyTeamLeaderboard(teamLeaderboardQueryResult));

            if (!teamLeaderboardQueryResult.Success)
            {
                Debug.LogWarning(Topic.SocialSystem, "Team leaderboard query failed: {0}", teamLeaderboardQueryResult.Error);
                success = false;
            }

            var globalLeaderboardQueryResult = new TeamManager.TeamsLeaderboardResult();
            // Teams ranking for the current tournament, searched below for this team's score and
            // place.
            yield return CoroutineHelper.StartCoroutine(TeamManager.GetTeamsLeaderboard(globalLeaderboardQueryResult, TournamentUtilities.GetCurrentTournament()));

            if (!globalLeaderboardQueryResult.Success)
            {
                Debug.LogWarning(Topic.SocialSystem, "Global leaderboard query failed: {0}", globalLeaderboardQueryResult.Error);
                success = false;
            }

            if (success)
            {
                var team = teamQueryResult.Team;
                // A team not in the global leaderboard keeps points 0 and rank 0, and rank 0 hides
                // the position label.
                var teamLeaderboardEntry = globalLeaderboardQueryResult.Entries.Find(entry => entry.TeamId == team.Id);

                var points = 0L;
                var rank = 0;
                if (teamLeaderboardEntry != null)
                {
                    points = teamLeaderboardEntry.Score;
                    rank = teamLeaderboardEntry.Rank;
                }

                UpdateMemberList(teamLeaderboardQueryResult, team);

                TeamName.text = team.Name;
                TeamPoints.text = points.Scale(true);
                if (rank > 0)
                {
                    Position.gameObject.SetActive(true);
                    Position.text = Language.Format("TEXT_TEAMS_POSITION", rank);
                }
                else
                {
                    Position.gameObject.SetActive(false);
                }
                TeamMessage.text = team.Message;
                UpdateLockSwitch(team.Locked);

                // All admin tools and the lock switches are shown or enabled only when the local
                // player is this team's admin.
                EditTeamMessageButton.gameObject.SetActive(team.IsAdmin);
                ChangePasswordButton.gameObject.SetActive(team.IsAdmin);
                KickMemberButton.gameObject.SetActive(team.IsAdmin);
                MakeAdminButton.gameObject.SetActive(team.IsAdmin);

                TeamLockSwitchLocked.interactable = team.IsAdmin;
                TeamLockSwitchUnlocked.interactable = team.IsAdmin;

                ActiveSection = Section.TeamInfo;
            }
            else
            {
                ActiveSection = Section.Error;
            }
        }
        else
        {
            ActiveSection = Section.NoTeam;
        }
        // Set on every outcome, including Error and NoTeam, so a failed fetch is retried by the
        // 180 second check rather than every frame.
        LastRefresh = DateTime.UtcNow;
        Refreshing = false;
    }

    /// <summary>
    /// With a team, the server count is used; with null, the count is the number of rows built,
    /// which is what follows a local kick.
    /// </summary>
    private void UpdateTeamMemberCount(Team team)
    {
        if (team != null)
        {
            MemberCount.text = Language.Format("TEXT_TEAMS_MEMBER_COUNT", team.MemberCount, TeamManager.MaxTeamMembers);
        }
        else
        {
            MemberCount.text = Language.Format("TEXT_TEAMS_MEMBER_COUNT", MemberList.Count, TeamManager.MaxTeamMembers);
        }
    }

    /// <summary>
    /// Rows are built in two passes: members on the team leaderboard first, admin on top and the
    /// rest in leaderboard order, then team members with no leaderboard entry at the end.
    /// </summary>
    private void UpdateMemberList(TeamManager.TeamLeaderboardResult result, Team team)
    {
        ClearMemberList();

        var leaderboardMembers = result.Entries;

        var sortedIndexList = new List<int>();
        // A copy of the member list; each leaderboard user is removed from it, so what is left are
        // members with no score entry.
        var remainingTeamMembers = team.Members == null ? new List<TeamMember>() : new List<TeamMember>(team.Members);
        var myUserId = ProfileManager.PlayerProfile.UserID;

        int localPlayerPlace = -1;
        for (int i = 0; i < leaderboardMembers.Count; ++i)
        {
            var leaderboardMember = leaderboardMembers[i];

            if (leaderboardMember.UserId == myUserId)
            {
                // The local player's leaderboard rank, reported to analytics; it stays -1 if the
                // player has no entry.
                localPlayerPlace = leaderboardMember.Rank;
            }

            if (leaderboardMember.UserId == team.AdminId)
            {
                // Moving the admin's index to the front keeps the others in order: entries A, B,
                // Admin give the index order 2, 0, 1.
                sortedIndexList.Insert(0, i);
            }
            else
            {
                sortedIndexList.Add(i);
            }

            remainingTeamMembers.RemoveAll(teamMember => teamMember.id == leaderboardMember.UserId);
        }

        float totalTeamDistance = 0f;
        int teamDistanceCount = 0;

        var facebookEntries = new List<TeamMemberListEntry>();
        int i1;
        // i1 is declared outside the loop so the second pass keeps counting on from the
        // leaderboard count, keeping the light and dark row striping continuous.
        for (i1 = 0; i1 < leaderboardMembers.Count; ++i1)
        {
            var leaderboardMember = leaderboardMembers[sortedIndexList[i1]];

            // AddToUIList returns -1 for members with no rank data; only values of 0 or more are
            // averaged, so distances 2 and 4 plus one missing member give 6 / 2 = 3.
            float distance = AddToUIList(team, myUserId, facebookEntries, i1, leaderboardMember, leaderboardMember.UserId, leaderboardMember.UserName);
            if (distance >= 0)
            {
                totalTeamDistance += distance;
                ++teamDistanceCount;
            }
        }

        foreach (var missingTeamMember in remainingTeamMembers)
        {
            float distance = AddToUIList(team, myUserId, facebookEntries, i1, missingTeamMember.id, missingTeamMember.displayName);
            if (distance >= 0)
            {
                totalTeamDistance += distance;
                ++teamDistanceCount;
            }
            ++i1;
        }

        var averageTeamDistance = teamDistanceCount <= 0 ? 0f : (totalTeamDistance / teamDistanceCount);
        AnalyticsManager.OnTeamIntraBoard(teamDistanceCount, localPlayerPlace, averageTeamDistance);

        // Shows the number of rows just built against TeamManager.MaxTeamMembers.
        UpdateTeamMemberCount(null);

        int localPlayerPlaceIndex = 0;

        // With localPlayerPlaceIndex at 0 this orders the Facebook rows by the absolute value of
        // their leaderboard Rank, smallest first; only rows with a leaderboard entry are in this
        // list, so Member is set.
        facebookEntries.Sort(
            (x, y) => Math.Abs(x.Member.Rank - localPlayerPlaceIndex) - Math.Abs(y.Member.Rank - localPlayerPlaceIndex));

        // Update player facebook photos
        if (SocialManager.Get.FacebookEnabled)
        {
            StartCoroutine(GetFacebookProfileImagesCoroutine(facebookEntries));
        }
    }

    /// <summary>
    /// For members with no leaderboard entry: Member stays null, so score shows 0, no Facebook
    /// photo is queued and the returned distance is -1.
    /// </summary>
    private float AddToUIList(Team team, string myUserId, List<TeamMemberListEntry> facebookLeaderboardEntries, int index, string userId, string userDisplayName)
    {
        return AddToUIList(team, myUserId, facebookLeaderboardEntries, index, null, userId, userDisplayName);
    }

    /// <summary>
    /// Clones the template, fills it for one member and adds it to MemberList; index only picks
    /// light or dark striping for non-admin rows, and the return value is the member's rank
    /// distance or -1 without leaderboard data.
    /// </summary>
    private float AddToUIList(Team team, string myUserId, List<TeamMemberListEntry> facebookLeaderboardEntries, int index, TeamMemberLeaderboardEntry leaderboardMember, string userId, string userDisplayName)
    {
        var go = UnityEngine.Object.Instantiate(MemberListEntryTemplate.gameObject);
        go.gameObject.SetActive(true);
        // Passing false keeps the clone's local layout values instead of preserving its world
        // position under the new parent.
        go.GetComponent<RectTransform>().SetParent(MemberLeaderboard, false);
        go.transform.localScale = Vector3.one;

        var entry = go.GetComponent<TeamMemberListEntry>();
        entry.Member = leaderboardMember;
        entry.BasicMember = new TeamMemberBasics(userId, userDisplayName);

        var rank = -1;
        // The local player's row uses profile data: the unfiltered name, the Facebook picture if
        // present or else the chosen avatar, and the profile rank even without a leaderboard
        // entry.
        if (userId == myUserId)
        {
            entry.Name.text = ProfileManager.PlayerProfile.UnfilteredPlayerName;
            entry.Avatar.sprite = SocialManager.Get.PlayerFacebookSprite ?? Resources.Load<Sprite>("avatar_" + ProfileManager.PlayerProfile.AvatarID);
            rank = ProfileManager.PlayerProfile.Rank.Rank;
        }
        else
        {
            entry.Name.text = userDisplayName;
            if (leaderboardMember != null && !string.IsNullOrEmpty(leaderboardMember.FacebookId))
            {
                // Other players with a Facebook id are collected so their photos can replace the
                // placeholder avatar later.
                facebookLeaderboardEntries.Add(entry);
            }
            // The placeholder avatar comes from the user id's hash, giving a number from 1 to 20,
            // so the same id picks the same avatar in the same run.
            var avatarId = (Math.Abs(userId.GetHashCode()) % 20) + 1;
            var avatarName = "avatar_" + avatarId;
            entry.Avatar.sprite = Resources.Load<Sprite>(avatarName);
            if (leaderboardMember != null)
            {
                rank = leaderboardMember.PlayerRank;
            }
        }

        // Player ranks are 1-based and the icon array 0-based: rank 3 uses RankIcons[2]; a missing
        // rank (-1) or rank 0 turns the badge off.
        rank -= 1;
        var allRanks = RankAssets.Instance.RankIcons;
        if (rank >= 0 && rank < allRanks.Length)
        {
            entry.RankBadge.sprite = allRanks[rank];
        }
        else
        {
            entry.RankBadge.enabled = false;
        }

        // The admin row gets the top banner with its own offsets, and its canvas sorting order is
        // raised by one so it draws above the rows next to it.
        if (userId == team.AdminId)
        {
            entry.AdminTag.gameObject.SetActive(true);
            entry.Background.rectTransform.offsetMax = entry.AdminEntryBGOffsetMax;
            entry.Background.rectTransform.offsetMin = entry.AdminEntryBGOffsetMin;
            entry.Background.sprite = entry.TopBanner;
            entry.SelectionHighlight.sprite = entry.TopBanner;
            var canvas = entry.Canvas;
            canvas.sortingOrder += 1;
        }
        else
        {
            entry.AdminTag.gameObject.SetActive(false);
            // Odd index gives the dark banner and even the light one.
            entry.Background.sprite = (index % 2 != 0) ? entry.DarkBanner : entry.LightBanner;
        }

        float distance = -1;
        long score = 0;
        if (leaderboardMember != null)
        {
            distance = AnalyticsManager.RationalRank(leaderboardMember.PlayerRank, leaderboardMember.PlayerStage);
            score = leaderboardMember.Score;
        }

        entry.TeamPoints.text = score.Scale(true);

        // The tap button exists only for admins, so only admins can select a member for kick or
        // make admin.
        entry.Button.gameObject.SetActive(team.IsAdmin);
        entry.TapCallback = MemberSelected;

        entry.Update();
        MemberList.Add(entry);

        // The GameObject name carries member, admin tag and score so rows can be told apart in the
        // scene hierarchy.
        go.name = string.Format("Member: {0}{1}: {2})", userDisplayName, userId == team.AdminId ? " (ADMIN)" : string.Empty, score.Scale(true));

        return distance;
    }

    /// <summary>
    /// Destroys every row object and empties the list; on first call it only creates the list.
    /// </summary>
    private void ClearMemberList()
    {
        if (MemberList == null)
        {
            MemberList = new List<TeamMemberListEntry>();
        }

        foreach (var entry in MemberList)
        {
            UnityEngine.Object.Destroy(entry.gameObject);
        }

        MemberList.Clear();
    }

    /// <summary>
    /// Keeps the selection highlight on the single row whose user id matches the tapped member.
    /// </summary>
    private void MemberSelected(TeamMemberBasics member, TeamMemberListEntry guiMember)
    {
        SelectedMember = member;
        foreach (var entry in MemberList)
        {
            entry.SelectionHighlight.gameObject.SetActive(entry.BasicMember.UserId == SelectedMember.UserId);
        }
    }

    /// <summary>
    /// Swaps the message text for an input field filled with the current message and hides the edit
    /// button until the edit ends.
    /// </summary>
    public void UI_ShowTeamMessageInputField()
    {
        TeamMessageInputField.text = TeamMessage.text;
        TeamMessage.gameObject.SetActive(false);
        TeamMessageInputField.gameObject.SetActive(true);
        TeamMessageInputField.Select();
        TeamMessageInputField.ActivateInputField();
        EditTeamMessageButton.gameObject.SetActive(false);
        TeamMessageInputJustFocused = true;
    }

    public void UI_FinishedEditingTeamMessage()
    {
        StartCoroutine(FinishedEditingTeamMessage());
    }

    /// <summary>
    /// The new message is shown before the server replies; on failure the old text comes back, with
    /// a dedicated dialog for a message that is too long and a generic server error otherwise.
    /// </summary>
    private IEnumerator FinishedEditingTeamMessage()
    {
        var oldMessage = TeamMessage.text;
        var newMessage = TeamMessageInputField.text;
        TeamMessage.text = newMessage;
        TeamMessage.gameObject.SetActive(true);
        TeamMessageInputField.gameObject.SetActive(false);

        var result = new TeamManager.Result();
        yield return StartCoroutine(TeamManager.ChangeTeamMessage(result, newMessage));

        if (result.Success)
        {
            AnalyticsManager.OnTeamMessageEdit(newMessage);
        }
        else
        {
            Debug.LogError(Topic.SocialSystem, "Couldn't change team message: {0}", result.Error);

            TeamMessage.text = oldMessage;
            if (result.Error == TeamResultError.MessageTooLong)
            {
                var settings = new DialogBoxSettings()
                {
                    DisableAutoTranslate = true,
                    Title = Language.Get("TEXT_SERVER_ERROR_DIALOG_TITLE"),
                    Text = Language.Get("TEXT_TEAMS_ERROR_MESSAGE_TOO_LONG"),
                    OptionToTriggerOnBackButton = 0,
                    PrefabName = "DialogBox_Blank_Untranslated",
                    UntranslatedAnalyticsText = "TEXT_TEAMS_ERROR_MESSAGE_TOO_LONG",
                    DestroyOnAction = new[] { true }
                };
                settings.AddButton(Language.Get("TEXT_OK"), () =>
                {
                    AudioManager.PlaySfx(SFX.UI.Select);
                });

                UIScreen.ShowDialogBox(settings);
            }
            else
            {
                GenericDialogBoxes.ShowGenericServerError();
            }
        }

        // The edit button comes back whatever the result, so the admin can try again.
        EditTeamMessageButton.gameObject.SetActive(true);
    }

    public void UI_ChangeTeamLockState(bool unlocked)
    {
    }

    /// <summary>
    /// Opens a text input dialog limited to 32 characters; Cancel closes it, while OK keeps it open
    /// so the request can show an error in the same dialog.
    /// </summary>
    public void UI_ShowChangeTeamPasswordDialog()
    {
        if (ScreenManager.TopScreen == null)
        {
            return;
        }

        DialogBox dialog = null;
        var settings = new DialogBoxSettings()
        {
            DisableAutoTranslate = true,
            Title = Language.Get("TEXT_TEAMS_CHANGE_PASSWORD"),
            Text = Language.Get("TEXT_TEAMS_CHANGE_PASSWORD_DIALOG_BODY"),
            OptionToTriggerOnBackButton = 0,
            PrefabName = "DialogBox_Input",
            UntranslatedAnalyticsText = "TEXT_TEAMS_CHANGE_PASSWORD_DIALOG_BODY",
            DestroyOnAction = new[] { true, false }
        };
        settings.AddButton(Language.Get("TEXT_CANCEL"), () => AudioManager.PlaySfx(SFX.UI.Back));
        // dialog is assigned after ShowDialogBox returns and is only read when the button is
        // pressed, so the closure sees the shown dialog.
        settings.AddButton(Language.Get("TEXT_OK"), () =>
        {
            // Buttons are disabled during the request so OK can't send it twice; the error line is
            // cleared from any earlier try.
            foreach (var button in dialog.ActiveButtons)
            {
                button.interactable = false;
            }
            dialog.ErrorMessage.text = string.Empty;
            StartCoroutine(TeamPasswordChangeCoroutine(dialog));
        });
        dialog = UIScreen.ShowDialogBox(settings);
        dialog.SetInputCharacterLimit(32);
        dialog.SetInputText(string.Empty);
        dialog.ActivateInputOnDevice();
    }

    /// <summary>
    /// Reads the password from the dialog's input field; on success the dialog closes, and on
    /// failure the buttons come back and the localized error is shown inside the dialog.
    /// </summary>
    private IEnumerator TeamPasswordChangeCoroutine(DialogBox dialog)
    {
        var newPassword = dialog.InputField.text;

        var result = new TeamManager.Result();
        yield return StartCoroutine(TeamManager.ChangeTeamPassword(result, newPassword));

        if (result.Success)
        {
            ScreenManager.RemoveScreen(dialog);
        }
        else
        {
            Debug.LogError(Topic.SocialSystem, "Couldn't change team password: {0}", result.Error);
            foreach (var button in dialog.ActiveButtons)
            {
                button.interactable = true;
            }
            dialog.ErrorMessage.text = Language.Get(result.ErrorLoctag);
        }
    }

    /// <summary>
    /// Asks the admin to confirm kicking SelectedMember; No closes the dialog, Yes keeps it open
    /// with its buttons disabled while KickMemberCoroutine runs.
    /// </summary>
    public void UI_ShowKickMemberDialog()
    {
        if (ScreenManager.TopScreen == null)
        {
            return;
        }

        DialogBox dialog = null;
        var settings = new DialogBoxSettings()
        {
            DisableAutoTranslate = true,
            Title = Language.Get("TEXT_TEAMS_KICK_MEMBER"),
            Text = Language.Format("TEXT_TEAMS_KICK_MEMBER_DIALOG_BODY", SelectedMember.UserName),
            OptionToTriggerOnBackButton = 0,
            PrefabName = "DialogBox_Blank_Untranslated",
            UntranslatedAnalyticsText = "TEXT_TEAMS_KICK_MEMBER_DIALOG_BODY",
            DestroyOnAction = new[] { true, false }
        };
        settings.AddButton(Language.Get("TEXT_NO"), () => AudioManager.PlaySfx(SFX.UI.Back));
        settings.AddButton(Language.Get("TEXT_YES"), () =>
        {
            foreach (var button in dialog.ActiveButtons)
            {
                button.interactable = false;
            }
            StartCoroutine(KickMemberCoroutine(dialog));
        });
        dialog = UIScreen.ShowDialogBox(settings);
    }

    /// <summary>
    /// Same confirmation flow as kicking, for passing the admin role to SelectedMember.
    /// </summary>
    public void UI_ShowMakeAdminDialog()
    {
        if (ScreenManager.TopScreen == null)
        {
            return;
        }

        DialogBox dialog = null;
        var settings = new DialogBoxSettings()
        {
            DisableAutoTranslate = true,
            Title = Language.Get("TEXT_TEAMS_MAKE_ADMIN"),
            Text = Language.Format("TEXT_TEAMS_MAKE_ADMIN_DIALOG_BODY", SelectedMember.UserName),
            OptionToTriggerOnBackButton = 0,
            PrefabName = "DialogBox_Blank_Untranslated",
            UntranslatedAnalyticsText = "TEXT_TEAMS_MAKE_ADMIN_DIALOG_BODY",
            DestroyOnAction = new[] { true, false }
        };
        settings.AddButton(Language.Get("TEXT_NO"), () => AudioManager.PlaySfx(SFX.UI.Back));
        settings.AddButton(Language.Get("TEXT_YES"), () =>
        {
            foreach (var button in dialog.ActiveButtons)
            {
                button.interactable = false;
            }
            StartCoroutine(MakeAdminCoroutine(dialog));
        });
        dialog = UIScreen.ShowDialogBox(settings);
    }

    /// <summary>
    /// SelectedMember is copied first so a new tap during the request doesn't change which member
    /// is reported and removed.
    /// </summary>
    private IEnumerator KickMemberCoroutine(DialogBox dialog)
    {
        var selectedMember = SelectedMember;
        var result = new TeamManager.Result();
        yield return StartCoroutine(TeamManager.KickMember(result, selectedMember.UserId));

        if (result.Success)
        {
            AnalyticsManager.OnTeamKick(selectedMember.UserId, selectedMember.LastPostTime, selectedMember.PlayerRank, selectedMember.PlayerStage);
            ScreenManager.RemoveScreen(dialog);

            // On success the row is removed locally without a refetch, and the count is recounted
            // from the remaining rows.
            var kickedMemberEntry = MemberList.Find(x => x.BasicMember.UserId == selectedMember.UserId);
            if (kickedMemberEntry != null)
            {
                MemberList.Remove(kickedMemberEntry);
                UnityEngine.Object.Destroy(kickedMemberEntry.gameObject);
                UpdateTeamMemberCount(null);
            }
            else
            {
                Debug.LogError(Topic.SocialSystem, "Could not find {0}:{1} to remove?!", selectedMember.UserId, selectedMember.UserName);
            }
            SelectedMember = null;
        }
        else
        {
            Debug.LogError(Topic.SocialSystem, "Couldn't kick {0} from team: {1}", selectedMember.UserName, result.Error);
            ScreenManager.RemoveScreen(dialog);
            GenericDialogBoxes.ShowGenericServerError();
        }
    }

    /// <summary>
    /// A new admin changes the admin row, the row order and which admin tools show, so the panel is
    /// refreshed rather than patched.
    /// </summary>
    private IEnumerator MakeAdminCoroutine(DialogBox dialog)
    {
        var selectedMember = SelectedMember;
        var result = new TeamManager.Result();
        yield return StartCoroutine(TeamManager.MakeAdmin(result, selectedMember.UserId));

        if (result.Success)
        {
            ScreenManager.RemoveScreen(dialog);
            Refresh();
            SelectedMember = null;
        }
        else
        {
            Debug.LogError(Topic.SocialSystem, "Couldn't make admin {0} in team: {1}", selectedMember.UserName, result.Error);
            ScreenManager.RemoveScreen(dialog);
            GenericDialogBoxes.ShowGenericServerError();
        }
    }

    /// <summary>
    /// Asks the player to confirm leaving; Cancel closes, Leave keeps the dialog open with buttons
    /// disabled until LeaveTeamCoroutine ends.
    /// </summary>
    public void UI_ShowLeaveTeamDialog()
    {
        if (ScreenManager.TopScreen == null)
        {
            return;
        }

        DialogBox dialog = null;
        var settings = new DialogBoxSettings()
        {
            DisableAutoTranslate = true,
            Title = Language.Get("TEXT_TEAMS_LEAVE_TEAM"),
            Text = Language.Get("TEXT_TEAMS_LEAVE_TEAM_DIALOG_BODY"),
            OptionToTriggerOnBackButton = 0,
            PrefabName = "DialogBox_Blank_Untranslated",
            UntranslatedAnalyticsText = "TEXT_TEAMS_LEAVE_TEAM_DIALOG_BODY",
            DestroyOnAction = new[] { true, false }
        };
        settings.AddButton(Language.Get("TEXT_CANCEL"), () => AudioManager.PlaySfx(SFX.UI.Back));
        settings.AddButton(Language.Get("TEXT_TEAMS_LEAVE"), () =>
        {
            foreach (var button in dialog.ActiveButtons)
            {
                button.interactable = false;
            }
            StartCoroutine(LeaveTeamCoroutine(dialog));
        });
        dialog = UIScreen.ShowDialogBox(settings);
    }

    /// <summary>
    /// The dialog closes in both outcomes; success refreshes every panel in the parent tab group,
    /// and failure shows the generic server error.
    /// </summary>
    private IEnumerator LeaveTeamCoroutine(DialogBox dialog)
    {
        var result = new TeamManager.TeamLeaveResult();
        yield return StartCoroutine(TeamManager.LeaveTeam(result));

        if (result.Success)
        {
            AnalyticsManager.OnTeamLeave(result.OldTeam, false);
            dialog.UI_RemoveThisScreen();
            ParentTabbedLayoutGroup.RefreshPanels();
        }
        else
        {
            Debug.LogError(Topic.SocialSystem, "Couldn't leave team: {0}", result.Error);
            dialog.UI_RemoveThisScreen();
            GenericDialogBoxes.ShowGenericServerError();
        }
    }
}
