/*
 * Shows the team leaderboard inside a tabbed panel and switches between a loading, an error and a
 * leaderboard section according to ActiveSection. Refresh starts the PopulateLeaderboard
 * coroutine, which shows the previous tournament when tab 0 is focused and the current one
 * otherwise. If the panel is not active and enabled, Refresh sets RefreshQueued instead, and
 * Update or the next focus acts on that flag. Update also queues a refresh once 180 seconds have
 * passed since LastRefresh. The coroutine first fetches the player's team, then clears the old
 * rows and builds new ones through CreateLeaderboardEntry. Losing focus during a refresh stops the
 * coroutine and queues another refresh.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class TeamLeaderboardPanel : TabbedLayoutGroupPanel
{
    /// <summary>
    /// Chooses which child section is visible. Loading is the enum's default value, so the panel
    /// starts in the loading state until a fetch sets Error or Leaderboard.
    /// </summary>
    private enum Section
    {
        Loading,
        Error,
        Leaderboard
    }

    /// <summary>
    /// Which edge of a row gets a fade, marking that the leaderboard continues beyond the fetched
    /// page in that direction.
    /// </summary>
    private enum GradientSide
    {
        None,
        Top,
        Bottom
    }

    [SerializeField]
    private GameObject LoadingSection;

    [SerializeField]
    private GameObject ErrorSection;

    [SerializeField]
    private GameObject LeaderboardSection;

    /// <summary>
    /// Parent transform that receives every instantiated row and divider.
    /// </summary>
    [SerializeField]
    private RectTransform TeamLeaderboard;

    [SerializeField]
    private TeamLeaderboardEntry TeamLeaderboardEntryTemplate;

    [SerializeField]
    private GameObject LeaderboardDividerTemplate;

    /// <summary>
    /// Rows and dividers built by the last refresh, kept so that the next refresh can destroy them
    /// before building new ones.
    /// </summary>
    private List<TeamLeaderboardEntry> TeamList = new List<TeamLeaderboardEntry>();
    private List<GameObject> DividerList = new List<GameObject>();

    private Section ActiveSection;
    /// <summary>
    /// Set when a refresh could not start or was interrupted; both Focused and Update call Refresh
    /// while it is set.
    /// </summary>
    private bool RefreshQueued;
    private bool Refreshing;
    /// <summary>
    /// Starts at DateTime.MinValue, so the first Update always finds the 180-second interval passed
    /// and queues a refresh.
    /// </summary>
    private DateTime LastRefresh;
    private Coroutine RefreshRoutine;

    private void Awake()
    {
        // Only clones of the templates are ever activated; the templates themselves stay hidden so
        // they never appear as rows.
        TeamLeaderboardEntryTemplate.gameObject.SetActive(false);
        LeaderboardDividerTemplate.SetActive(false);

        UpdateSectionVisibility();
    }

    public override void Focused(bool focused, int tabIndex)
    {
        base.Focused(focused, tabIndex);

        // The tab decides which tournament is shown, so switching tabs while focused needs a fresh
        // fetch.
        bool tabChanged = (LastTabIndexFocused != TabIndexFocused);

        if (focused)
        {
            if (tabChanged || RefreshQueued)
            {
                Refresh();
            }
        }

        UpdateSectionVisibility();

        if (!focused)
        {
            if (Refreshing)
            {
                // We've got a refresh in progress but not focusing this panel.
                // Queue another refresh, to happen later.
                if (TabIndexFocused == 0)
                {
                    if (RefreshRoutine != null) StopCoroutine(RefreshRoutine);
                }
                else
                {
                    if (RefreshRoutine != null) StopCoroutine(RefreshRoutine);
                }
                // Refresh does nothing while Refreshing is set, and the stopped coroutine won't
                // clear it, so it is cleared here to let the queued refresh start later.
                Refreshing = false;
                RefreshQueued = true;
            }
        }
    }

    public override void Refresh()
    {
        base.Refresh();

        // A second call during a running refresh is ignored. StartCoroutine needs an active,
        // enabled object, so otherwise the refresh is only queued.
        if (!Refreshing)
        {
            if (isActiveAndEnabled)
            {
                // Tab 0 maps to the previous tournament; any other tab maps to the current one.
                if (TabIndexFocused == 0)
                {
                    RefreshRoutine = StartCoroutine(PopulateLeaderboard(true));
                }
                else
                {
                    RefreshRoutine = StartCoroutine(PopulateLeaderboard(false));
                }
            }
            else
            {
                RefreshQueued = true;
            }
        }
    }

    private void Update()
    {
        TeamLeaderboardEntryTemplate.gameObject.SetActive(false);
        LeaderboardDividerTemplate.SetActive(false);

        UpdateSectionVisibility();

        // LastRefresh is stamped by the guard's callback, so the 180-second interval counts from
        // the end of the last refresh, not from its start.
        if (!Refreshing)
        {
            // Refresh every 3 minutes.
            if ((DateTime.UtcNow - LastRefresh).TotalSeconds >= 180d)
            {
                RefreshQueued = true;
            }
        }

        if (RefreshQueued)
        {
            Refresh();
        }
    }

    private void UpdateSectionVisibility()
    {
        LoadingSection.SetActive((ActiveSection == Section.Loading));
        ErrorSection.SetActive((ActiveSection == Section.Error));
        LeaderboardSection.SetActive((ActiveSection == Section.Leaderboard));
    }

    private IEnumerator PopulateLeaderboard(bool previousTournament)
    {
        // Wraps all the work in a GenericGuard whose callback stamps LastRefresh and clears
        // Refreshing.
        using (var guard = new GenericGuard(() => { LastRefresh = DateTime.UtcNow; Refreshing = false; }))
        {
            RefreshQueued = false;
            Refreshing = true;

            // The player's team is fetched before anything is cleared. On failure or a null team
            // the error section is set and the old rows are left in place.
            TeamManager.TeamResult currentTeamResult = new TeamManager.TeamResult();
            yield return StartCoroutine(TeamManager.GetMyTeamAndGlobalConfig(currentTeamResult));
            if (!currentTeamResult.Success
                || currentTeamResult.Team == null)
            {
                ActiveSection = Section.Error;
                yield break;
            }

            // Bounds the retry loop below to 10 seconds. The loop only repeats when a fetch
            // succeeds with null Entries. If time runs out, the section is left as it was.
            GameTimer timeout = new GameTimer(TimeSpan.FromSeconds(10));
            timeout.Start();

            // Caps how many ranked rows get a position in the list. The player's own row can still
            // be added beyond this cap.
            int maxTeams = TeamManager.MaxTeams;

            // Clear first in case we're refreshing - and only clear when we've found our own team so we don't
            // have to wait a potentially long time to show anything.
            foreach(TeamLeaderboardEntry team in TeamList)
            {
                Destroy(team.gameObject);
            }
            TeamList.Clear();

            // Clear dividers as well.
            foreach (GameObject divider in DividerList)
            {
                Destroy(divider);
            }
            DividerList.Clear();

            while (timeout.TimeRemaining > TimeSpan.Zero)
            {
                TeamManager.TeamsLeaderboardResult result = new TeamManager.TeamsLeaderboardResult();
                yield return StartCoroutine(TeamManager.GetTeamsLeaderboard(result, previousTournament ? TournamentUtilities.GetPreviousTournament() : TournamentUtilities.GetCurrentTournament()));
                if (result.Success)
                {
                    if (result.Entries != null)
                    {
                        ActiveSection = Section.Leaderboard;
                        UpdateSectionVisibility();

                        bool myTeamIsInLeaderboard = false;
                
                        // Only advance the count if we're not appending team entries to the existing list end on refresh.
                        int count = 0; 

                        // Example with maxTeams 50 and 52 entries: entries 0 to 49 get rows at
                        // positions 0 to 49, with dividers between them. Entries 50 and 51 are
                        // skipped unless one has the player's global rank. In that case it is
                        // added at position 50 with no divider.
                        for (int i = 0; i < result.Entries.Count; ++i)
                        {
                            TeamsLeaderboardEntry teamLeaderboardEntry = result.Entries[i];
                            
                            if(count < maxTeams)
                            {
                                // A divider goes before every capped row except the first, so
                                // dividers only sit between rows.
                                if(i > 0)
                                {
                                    GameObject divider = Instantiate(LeaderboardDividerTemplate.gameObject);
                                    divider.SetActive(true);
                                    divider.transform.SetParent(TeamLeaderboard, false);
                                    DividerList.Add(divider);
                                }

                                // Is it on the page?
                                if (teamLeaderboardEntry.Rank == TeamManager.TeamGlobalRank)
                                {
                                    CreateLeaderboardEntry(teamLeaderboardEntry, count, currentTeamResult.Team, GradientSide.None);
                                    myTeamIsInLeaderboard = true;
                                }
                                else
                                {
                                    GradientSide gradientSide = GradientSide.None;

                                    // A page whose first entry has a rank above 1 (for example,
                                    // starting at rank 11) fades at the top. A last entry ranked
                                    // below MaxTeams fades at the bottom. The player's rank row
                                    // skips both checks.
                                    if (i == 0 && teamLeaderboardEntry.Rank > 1)
                                    {
                                        // First row, and there are more entries above, so don't apply a gradient to the bottom
                                        gradientSide = GradientSide.Top;
                                    }
                                    else if (i == result.Entries.Count - 1 && teamLeaderboardEntry.Rank < TeamManager.MaxTeams)
                                    {
                                        gradientSide = GradientSide.Bottom;
                                    }

                                    // The return value is true when the entry's team id matches
                                    // the player's team. This also catches the player's row when
                                    // TeamGlobalRank did not match.
                                    bool usedIt = CreateLeaderboardEntry(teamLeaderboardEntry, count, currentTeamResult.Team, gradientSide);
                                    if (usedIt)
                                    {
                                        myTeamIsInLeaderboard = true;
                                    }
                                }
                                // Either way it came up, advanced count as we ARE refreshing team entries on the end of the list to
                                // keep the tournament running.
                                count++; 
                            }
                            else
                            {
                                if (teamLeaderboardEntry.Rank == TeamManager.TeamGlobalRank)
                                    CreateLeaderboardEntry(teamLeaderboardEntry, count, currentTeamResult.Team, GradientSide.None);
                            }
                            
                        }

                        // One successful, non-null result ends the coroutine; the retry loop never
                        // rebuilds a second time.
                        yield break;
                    }
                }
                else
                {
                    // A failed fetch shows the error section at once, without retrying.
                    ActiveSection = Section.Error;
                    yield break;
                }

                // Waits one frame before asking again.
                yield return null;
            }
        }
        
    }

    /// <summary>
    /// Clones the entry template under TeamLeaderboard, styles it by list position, highlights it
    /// when its team id equals currentTeam's, and fills in rank, name, member count and points. It
    /// records the entry in TeamList and returns true only when it highlighted the player's team.
    /// </summary>
    private bool CreateLeaderboardEntry(TeamsLeaderboardEntry teamLeaderboardEntry, int listPosition, Team currentTeam, GradientSide gradientSide)
    {
        GameObject teamLeaderboardEntry2 = Instantiate(TeamLeaderboardEntryTemplate.gameObject);
        teamLeaderboardEntry2.SetActive(true);

        TeamLeaderboardEntry entry = teamLeaderboardEntry2.GetComponent<TeamLeaderboardEntry>();
        // Passing false keeps the clone in the list's local space instead of keeping its world
        // position.
        entry.transform.SetParent(TeamLeaderboard, false);

        // Position 0 is raised one sorting order so it draws above the list, and it gets the
        // TopBanner sprite with the leader background offsets.
        if (listPosition == 0)
        {
            Canvas entryCanvas = entry.Canvas;
            entryCanvas.sortingOrder += 1;
            entry.Background.sprite = entry.TopBanner;
            entry.Background.rectTransform.offsetMax = entry.LeaderBGOffsetMax;
            entry.Background.rectTransform.offsetMin = entry.LeaderBGOffsetMin;
        }
        else
        {
            teamLeaderboardEntry2.transform.localScale = Vector2.one;
            // Rows alternate by position: odd positions get DarkBanner and even ones LightBanner,
            // so position 1 is dark and 2 is light.
            entry.Background.sprite = ((listPosition % 2) != 0) ? entry.DarkBanner : entry.LightBanner;
        }

        bool usedIt = false;

        // The player's row is raised one more sorting order; a player's team in position 0 ends up
        // two above the template's order.
        if (currentTeam != null && currentTeam.Id == teamLeaderboardEntry.TeamId)
        {
            entry.DisplayAsMyTeam();
            Canvas entryCanvas = entry.Canvas;
            entryCanvas.sortingOrder += 1;
            usedIt = true;
        }

        entry.Position.text = teamLeaderboardEntry.Rank.ToString();
        entry.TeamName.text = teamLeaderboardEntry.TeamName;
        entry.MemberCount.text = "{0}/{1}".Args(teamLeaderboardEntry.NumMembers, TeamManager.MaxTeamMembers);
        entry.TeamPoints.text = teamLeaderboardEntry.Score.Scale(true);

        if (gradientSide == GradientSide.Top)
        {
            entry.TopGradient.gameObject.SetActive(true);
        }
        else if (gradientSide == GradientSide.Bottom)
        {
            entry.BottomGradient.gameObject.SetActive(true);
        }

        TeamList.Add(entry);

        return usedIt;
    }

    /// <summary>
    /// Builds the same tracked divider as the inline code in PopulateLeaderboard, so the next
    /// refresh destroys it.
    /// </summary>
    private void CreateLeaderboardDivider()
    {
        GameObject leaderboardDivider = Instantiate(LeaderboardDividerTemplate.gameObject);
        leaderboardDivider.SetActive(true);
        leaderboardDivider.transform.SetParent(TeamLeaderboard, false);
        DividerList.Add(leaderboardDivider);
    }
}
