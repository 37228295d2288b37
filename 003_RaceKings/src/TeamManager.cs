using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Platforms;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Api.Messages;
using GUILayout = UnityEngine.GUILayout;

/// <summary>
/// Static store of the user's team state plus caches for the team, leaderboards, prizes and search
/// results. Every server call is a coroutine that fills a result object supplied by the caller.
/// </summary>
[DebuggableClass(DebugPanelFlags.StaticOnly)]
public static class TeamManager
{
    #region Constants
    public const int MinimumTeamSearchLength = 3;
    /// <summary>
    /// These timeouts are passed to TeamRequestCache. The team and leaderboards use CacheTimeout,
    /// search uses the shorter SearchCacheTimeout, and prizes use the longest,
    /// TeamPrizeCacheTimeout.
    /// </summary>
    public const int CacheTimeout = 180;
    public const int SearchCacheTimeout = 10;
    public const int TeamPrizeCacheTimeout = 3600;
    public const int MaxTeams = 50;
    #endregion

    #region Fields
    [DebugView]
    public static int TeamCreationCost;

    static TeamRequestCache<TeamResult> MyTeamCache;
    static Dictionary<int, TeamRequestCache<TeamsLeaderboardResult>> TeamGlobalLeaderboardCache;
    static TeamRequestCache<TeamLeaderboardResult> MyTeamLeaderboardCache;
    static TeamRequestCache<TeamPrizesResult> TeamPrizesCache;
    static TeamRequestCache<TeamListResult> TeamSearchCache;

    static string TeamSearchLastTerm;
    static long TeamSearchLastOffset;

    static int TeamToJoin;
    #endregion

    /// <summary>
    /// Subscribes once for the life of the process. Reset leaves the subscription alone, so
    /// GetMessages keeps running across logins and reads whatever team cache is current.
    /// </summary>
    static TeamManager()
    {
        ScriptMessage.Listener += GetMessages;
        Reset();
    }

    #region Public Properties
    //
    // User's own team related properties
    //
    /// <summary>
    /// Unique identifier of the team the user is associated with, or null if none.
    /// NOTE: User has a team if (!String.IsNullOrEmpty(TeamManager.TeamId))
    /// </summary>
    [DebugView]
    public static string TeamId { get; private set; }

    [DebugView]
    public static bool IsTeamMember
    {
        // An empty TeamId counts as no team, the same as null.
        get { return !string.IsNullOrEmpty(TeamId); }
    }

    [DebugView]
    public static long TeamCount { get; private set; }

    /// <summary>
    /// Max amount of users the user's team can handle
    /// </summary>
    [DebugView]
    public static int MaxTeamMembers { get; private set; }

    /// <summary>
    /// Whether or not to restrict the use of international characters in team names
    /// </summary>
    [DebugEdit]
    public static bool RestrictInternationalTeamNames { get; private set; }

    /// <summary>
    /// Global rank the user's team currently has
    /// Updated from server responses and when the global team leaderboard is requested
    /// </summary>
    [DebugView]
    public static int TeamGlobalRank { get; private set; }
    #endregion

    #region Private Properties
    //
    // Access properties
    //

    /// <summary>
    /// Rank this player needs to obtain to access teams
    /// Loaded from Panic Levers
    /// </summary>
    [DebugView]
    static int AccessRank { get { return NetworkManager.PanicLevers.OpenTeamsAtLevel; } }

    /// <summary>
    /// Stage of the rank this player needs to obtain to access teams
    /// Loaded from Panic Levers
    /// </summary>
    [DebugView]
    static int AccessStage { get { return NetworkManager.PanicLevers.OpenTeamsAtStage; } }
    public static bool TeamsAccessible
    {
        get
        {
            // Teams are accessible only when AccessRank is 1 to 9 and the player is at or past
            // that rank and stage. Example: with AccessRank 3 and AccessStage 2, rank 3 stage 2
            // passes and any stage of rank 4 passes, but rank 3 stage 1 fails. An AccessRank of 0
            // or 10 locks everyone out, matching the "offline" and "coming soon" branches in
            // MaybeShowScreen.
            return (RankManager.GetCurrentRankData().Rank > AccessRank || (RankManager.GetCurrentRankData().Rank == AccessRank && RankManager.GetCurrentRankData().Stage >= AccessStage))
                    && AccessRank > 0 && AccessRank < 10;
        }
    }

    [DebugView]
    public static string TeamName
    {
        get
        {
            var result = MyTeamCache.CachedResult;
            // Empty until the team cache holds a successful result that contains a team.
            if (result.Success && result.Team != null)
            {
                return result.Team.Name;
            }

            return string.Empty;
        }
    }
    #endregion

    #region Public Functions
    [DebugPanelManualGUI]
    static void DebugPanelRender()
    {
        using (new GuiHorizontal())
        {
            string buttonLabel = "create";
            if (GUILayout.Button(buttonLabel))
            {
                var result = new TeamCreateResult();
                // TeamCreationCost stays -1 until the global config has been fetched.
                CoroutineHelper.StartCoroutine(CreateTeam(result, "My Flippin' Team", TeamCreationCost));
            }
        }

        using (new GuiHorizontal())
        {
            string buttonLabel = "leave";
            if (GUILayout.Button(buttonLabel))
            {
                var result = new TeamLeaveResult();
                CoroutineHelper.StartCoroutine(LeaveTeam(result));
            }
        }

        using (new GuiHorizontal())
        {
            string buttonLabel = "list";
            if (GUILayout.Button(buttonLabel))
            {
                TeamListResult result = new TeamListResult();
                CoroutineHelper.StartCoroutine(FindTeams(result, string.Empty, 0));
            }
        }

        // Lists the cached search page, which the "list" button fills.
        List<FoundTeam> teams = TeamSearchCache.CachedResult.Teams;
        using (new GuiHorizontal())
        {
            string buttonLabel = "join";
            if (GUILayout.Button(buttonLabel))
            {
                if (teams != null)
                {
                    // The slider runs from 0 to 10 whatever the number of listed teams, so this
                    // check keeps the index within the cached page.
                    if (TeamToJoin < teams.Count)
                    {
                        var result = new TeamResult();
                        CoroutineHelper.StartCoroutine(JoinTeam(result, teams[TeamToJoin].Id, string.Empty));
                    }
                }
            }

            GUILayout.Label(TeamToJoin.ToString());
            TeamToJoin = (int)GUILayout.HorizontalSlider(TeamToJoin, 0, 10);
        }

        if (teams != null)
        {
            int counter = 0;

            foreach (FoundTeam team in teams)
            {
                using (new GuiHorizontal())
                {
                    GUILayout.Label(string.Format("{0}: {1}: {2}", counter, team.Name, team.Id));
                    counter++;
                }
            }
        }
    }

    #region Team Result/Leave Result/etc
    //
    // The structures below represent the objects that are passed back from any coroutine
    // that queries the server.
    //
    public class Result
    {
        public bool Success;
        public string ErrorLoctag;
        public TeamResultError Error;

        /// <summary>
        /// Copies references only. A result and the cache it was copied from share the same Team
        /// object and lists, so later edits to the cached data show through results copied earlier.
        /// </summary>
        protected void Copy(Result other)
        {
            Success = other.Success;
            ErrorLoctag = other.ErrorLoctag;
            Error = other.Error;
        }

        public override string ToString()
        {
            return string.Format("{0}: {1} ({2})", Success, Error, ErrorLoctag);
        }
    }

    public class TeamResult : Result
    {
        public Team Team;

        public void Copy(TeamResult other)
        {
            Copy((Result)other);
            Team = other.Team;
        }
    }

    public class TeamCreateResult : TeamResult
    {
        public int NewPrice;
    }

    public class TeamLeaveResult : Result
    {
        public Team OldTeam;
    }

    public class TeamLeaderboardResult : Result
    {
        public List<TeamMemberLeaderboardEntry> Entries;

        public void Copy(TeamLeaderboardResult other)
        {
            Copy((Result)other);
            Entries = other.Entries;
        }
    }

    public class TeamPrizesResult : Result
    {
        public List<EventPrize> Prizes;

        public void Copy(TeamPrizesResult other)
        {
            Copy((Result)other);
            Prizes = other.Prizes;
        }
    }

    public class TeamListResult : Result
    {
        public List<FoundTeam> Teams;

        public void Copy(TeamListResult other)
        {
            Copy((Result)other);
            Teams = other.Teams;
        }
    }

    public class TeamsLeaderboardResult : Result
    {
        public List<TeamsLeaderboardEntry> Entries;

        public void Copy(TeamsLeaderboardResult other)
        {
            Copy((Result)other);
            Entries = other.Entries;
        }
    }
    #endregion

    /// <summary>
    /// Opens the teams screen if the user has access to teams, otherwise shows a dialog explaining why not
    /// </summary>
    public static void MaybeShowScreen()
    {
        if (TeamsAccessible)
        {
            ScreenManager.NewScreen<TeamsScreen>(false, true);
        }
        else
        {
            DialogBoxSettings settings;

            // Is the user supposed to have team access at all? (is "Offline")
            if (AccessRank <= 0)
            {
                settings = new DialogBoxSettings
                {
                    DisableAutoTranslate = true,
                    Title = Language.Get("TEXT_TEAMS_OFFLINE_TITLE"),
                    OptionToTriggerOnBackButton = 0,
                    PrefabName = "DialogBox_Blank",
                    Text = Language.Get("TEXT_TEAMS_OFFLINE_BODY"),
                    UntranslatedAnalyticsText = "TEXT_TEAMS_OFFLINE_TITLE"
                };
                settings.AddButton(Language.Get("TEXT_OK"), new UnityEngine.Events.UnityAction(() =>
                {
                    AudioManager.PlaySfx(SFX.UI.Select);
                }));
                UIScreen.ShowDialogBox(settings);
            }

            // Teams are not available yet
            else if (AccessRank > 9)
            {
                settings = new DialogBoxSettings
                {
                    DisableAutoTranslate = true,
                    Title = Language.Get("TEXT_CLANS_COMING_SOON"),
                    OptionToTriggerOnBackButton = 0,
                    PrefabName = "DialogBox_Blank",
                    Text = Language.Get("TEXT_CLANS_COMING_SOON_DESCRIPTION"),
                    UntranslatedAnalyticsText = "TEXT_CLANS_COMING_SOON_DESCRIPTION"
                };
                if (KTAccountManager.isLoggedIn())
                {
                    settings.AddButton("TEXT_CANCEL", () =>
                    {
                        AudioManager.PlaySfx(SFX.UI.Back);
                    });
                    settings.AddButton("TEXT_CLANS_COMING_SOON_GO_TO_FORUMS", () =>
                    {
                        AudioManager.PlaySfx(SFX.UI.Select);

                        KTPlay.OpenDeepLink("KTRL.1496137307");
                        AnalyticsManager.OnTeamsRequestMoreInfo();
                    });
                }
                else
                {
                    settings.AddButton(Language.Get("TEXT_OK"), () =>
                    {
                        AudioManager.PlaySfx(SFX.UI.Back);
                    });
                }
                UIScreen.ShowDialogBox(settings);
            }

            // Player's rank is too low to access teams
            else
            {
                // With a required stage above 1, the dialog names the next rank up. AccessRank 3
                // with AccessStage 2 shows TEXT_RANK_NAME_4, and with AccessStage 1 it shows
                // TEXT_RANK_NAME_3.
                var displayRank = AccessRank;
                if (AccessStage > 1)
                {
                    displayRank++;
                }

                string rankName = Language.Get(string.Format("TEXT_RANK_NAME_{0}", displayRank));

                settings = new DialogBoxSettings
                {
                    DisableAutoTranslate = true,
                    Title = Language.Get("TEXT_TEAMS_INACCESSIBLE_TITLE"),
                    Text = Language.Format("TEXT_TEAMS_INACCESSIBLE_BODY", rankName),
                    OptionToTriggerOnBackButton = 0,
                    PrefabName = "DialogBox_Big_character",
                    UntranslatedAnalyticsText = "TEXT_TEAMS_INACCESSIBLE_TITLE"
                };
                settings.AddButton(Language.Get("TEXT_OK"), new UnityEngine.Events.UnityAction(() =>
                {
                    AudioManager.PlaySfx(SFX.UI.Select);
                }));
                UIScreen.ShowDialogBox(settings);
            }
        }
    }

    public static void Reset()
    {
        // Clears everything tied to the logged-in user. The static constructor runs it before any
        // other member can be used.
        TeamId = null;
        TeamCount = 0L;
        // The -1 values mean "not loaded yet". GetMyTeamAndGlobalConfig trusts its cache only once
        // TeamCreationCost and MaxTeamMembers are 0 or more, so after a Reset the next config call
        // always goes to the server. TeamGlobalRank uses -1 the same way after team changes.
        MaxTeamMembers = -1;
        TeamCreationCost = -1;
        RestrictInternationalTeamNames = false;
        TeamGlobalRank = -1;

        // Reset the caches, since whoever logs in next most likely isn't the owner of the cached results
        MyTeamCache = new TeamRequestCache<TeamResult>(CacheTimeout);
        TeamGlobalLeaderboardCache = new Dictionary<int, TeamRequestCache<TeamsLeaderboardResult>>();
        MyTeamLeaderboardCache = new TeamRequestCache<TeamLeaderboardResult>(CacheTimeout);
        TeamPrizesCache = new TeamRequestCache<TeamPrizesResult>(TeamPrizeCacheTimeout);
        TeamSearchCache = new TeamRequestCache<TeamListResult>(SearchCacheTimeout);

        TeamSearchLastTerm = null;
        // Starts at -1 so the first FindTeams call never reuses the cache. SearchTermsEqual treats
        // null and "" alike, so an empty first search matches the null stored term, but offset 0
        // still differs from -1 and forces a request.
        TeamSearchLastOffset = -1;
    }

    /// <summary>
    /// Updates the TeamId if the given object contains that info - synchronously
    /// </summary>
    /// <param name="scriptData">The scriptData to look for a TeamId in</param>
    public static void UpdateTeamMember(GSData scriptData)
    {
        // With the key absent, TeamId is left unchanged.
        if (!scriptData.ContainsKey("teamMember"))
        {
            Debug.LogWarning(Topic.Teams, "We were expecting a 'teamMember' parameter in the response, but it wasn't there!");
            return;
        }

        SetTeamId(scriptData.GetString("teamMember"));
    }

    static void SetTeamId(string newTeamId)
    {
        // Analytics is refreshed only on an actual change. Null and "" differ in this comparison,
        // so switching between them counts as a change.
        if (newTeamId == TeamId)
        {
            return;
        }

        TeamId = newTeamId;
        AnalyticsManager.DoUserUpdate();
    }

    /// <summary>
    /// Updates the globalRank if the given object contains that info in the right format
    /// </summary>
    /// <param name="scriptData">The scriptData to look for a team rank in</param>
    /// <returns>True if successful in updating the team's rank, False if not</returns>
    public static bool UpdateMyTeamRank(GSData scriptData, bool dataExpected)
    {
        try
        {
            int? teamGlobalRank = scriptData.GetInt("teamGlobalRank");
            if (!teamGlobalRank.HasValue)
            {
                // There's a few instances where we can't expect the server to be returning this (cloud script limitation), so there's a param pointing that out
                if (dataExpected)
                {
                    Debug.LogWarning(Topic.Teams, "We were expecting a 'teamGlobalRank' parameter in the response, but it wasn't there!");
                }
                return false;
            }

            // Written only when the key holds an int; otherwise the previous rank stays.
            TeamGlobalRank = teamGlobalRank.Value;
            return true;
        }
        catch (Exception e)
        {
            CrashlyticsExtensions.RecordException(Topic.Teams, e, "UpdateMyTeamRank()");
            return false;
        }
    }

    /// <summary>
    /// Sets the TeamId and Team Name if the given object contains that info - synchronously
    /// </summary>
    /// <param name="scriptData">The scriptData to look for a TeamId and Team Name in</param>
    /// <returns>True if successful, False otherwise</returns>
    public static bool UpdateMyTeam(GSData scriptData, bool dataExpected)
    {
        try
        {
            if (!scriptData.ContainsKey("team"))
            {
                if (dataExpected)
                {
                    Debug.LogWarning(Topic.Teams, "We were expecting a 'team' parameter in the response, but it wasn't there!");
                }
                return false;
            }

            var data = scriptData.GetGSData("team");
            var team = data != null ? GSDataExtensions.ToObject<Team>(data) : null;

            if (team != null)
            {
                // Replaced with an empty list so the loop below and later readers of the member
                // list never meet null.
                if (team.Members == null)
                {
                    Debug.LogError(Topic.Teams, "Team in response is missing Member list!? Wtf?!");
                    team.Members = new List<TeamMember>();
                }

                foreach (TeamMember member in team.Members)
                {
                    StringExtensions.RemoveSurrogatePairs(ref member.displayName);
                }

                StringExtensions.RemoveSurrogatePairs(ref team.Name);
                StringExtensions.RemoveSurrogatePairs(ref team.Message);
            }

            // A "team" key whose value is null still counts as success. The cache then holds a
            // null Team and TeamId is cleared, so a response carrying a null team ends the user's
            // membership. Callers such as CreateTeam treat the return value as success, not a
            // non-null team.
            MyTeamCache.Success(result => result.Team = team);
            SetTeamId(team != null ? team.Id : null);
            return true;
        }
        catch (Exception e)
        {
            CrashlyticsExtensions.RecordException(Topic.Teams, e, "UpdateMyTeam()");
            return false;
        }
    }

    /// <summary>
    /// Sets the pricePerTeamCreation if the given object contains that info - synchronously
    /// </summary>
    /// <param name="scriptData">The scriptData to look for a team cost number in</param>
    /// <returns>True if successful, False otherwise</returns>
    static bool UpdateTeamCreationCost(GSData scriptData, bool dataExpected)
    {
        try
        {
            if (!scriptData.ContainsKey("teamCreationCost"))
            {
                if (dataExpected)
                {
                    Debug.LogWarning(Topic.Teams, "We were expecting a 'teamCreationCost' parameter in the response, but it wasn't there!");
                }
                return false;
            }

            // If GetInt yields null the cast throws. The catch records it, returns false and
            // TeamCreationCost keeps its old value.
            TeamCreationCost = (int)scriptData.GetInt("teamCreationCost");
            return true;
        }
        catch (Exception e)
        {
            CrashlyticsExtensions.RecordException(Topic.Teams, e, "UpdateTeamCreationCost()");
            return false;
        }
    }

    /// <summary>
    /// Sets the maxTeamMembers if the given object contains that info - synchronously
    /// </summary>
    /// <param name="scriptData">The scriptData to look for a maxTeamMembers number in</param>
    /// <returns>True if successful, False otherwise</returns>
    static bool UpdateMaxTeamMemberCount(GSData scriptData, bool dataExpected)
    {
        try
        {
            if (!scriptData.ContainsKey("maxTeamMembers"))
            {
                // There's a few instances where we can't expect the server to be returning this (cloud script limitation), so there's a param pointing that out
                if (dataExpected)
                {
                    Debug.LogWarning(Topic.Teams, "We were expecting a 'maxTeamMembers' parameter in the response, but it wasn't there!");
                }
                return false;
            }

            // As with the creation cost: a null value throws in the cast, and the old
            // MaxTeamMembers stays.
            MaxTeamMembers = (int)scriptData.GetInt("maxTeamMembers");
            return true;
        }
        catch (Exception e)
        {
            CrashlyticsExtensions.RecordException(Topic.Teams, e, "UpdateMaxTeamMemberCount()");
            return false;
        }
    }

    /// <summary>
    /// Gets The Team Prizes
    /// </summary>
    /// <param name="scriptData">The scriptData to look for the team prizes in</param>
    /// <returns>True if successful, False otherwise</returns>
    static bool UpdateTeamPrizes(GSData scriptData)
    {
        try
        {
            if (!scriptData.ContainsKey("teamPrizes"))
            {
                Debug.LogWarning(Topic.Teams, "We were expecting a 'teamPrizes' parameter in the response, but it wasn't there!");
                return false;
            }

            var data = scriptData.GetGSData("teamPrizes");
            var prizes = data != null ? GSDataExtensions.ToObject<List<EventPrize>>(data) : null;

            TeamPrizesCache.Success(result => result.Prizes = prizes);
            return true;
        }
        catch (Exception e)
        {
            CrashlyticsExtensions.RecordException(Topic.Teams, e, "UpdateTeamPrizes()");
            return false;
        }
    }

    /// <summary>
    /// Gets the user's team together with the global team config (creation cost, max members, tournament end times).
    /// Mostly a convenience operation, to be used on app startup and maybe after creating a team.
    ///
    /// The team cache ensures this operation can be performed lazily, if neccesary.
    /// </summary>
    public static IEnumerator GetMyTeamAndGlobalConfig(TeamResult result)
    {
        // Waits while this cache is querying, so the check below sees the outcome of a request
        // already under way.
        yield return MyTeamCache.WaitWhileQuerying();

        // Served from cache only when the global config is loaded as well as the team cache being
        // usable. A usable team cache alone doesn't skip the request, because creation cost, max
        // members and tournament end times are set only from this event's response.
        if (TeamCreationCost >= 0 && MaxTeamMembers >= 0 && TournamentUtilities.HasTournamentEndDataFromServer && MyTeamCache.UseCachedResult)
        {
            result.Copy(MyTeamCache.CachedResult);
            yield break;
        }

        yield return new LogEventRequest()
            .SetEventKey("TeamGetMyTeam")
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Team_GetMyTeam)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Team_GetMyTeam)
            .SetEventAttribute("wantTeamGlobalData", "True")
            .SetEventAttribute("wantTeam", "True")
            .AwaitResponse(Topic.Teams, response =>
        {
            GSData scriptData = response.ScriptData;
            // On a missing scriptData or an error response the result is left as the caller built
            // it: Success false and no Error set.
            if (scriptData == null)
            {
                Debug.LogWarning(Topic.Teams, "No scriptData received after calling {0}!", "TeamGetMyTeam");
                return;
            }

            // Runs before the HasErrors check so TeamId follows the server even on an error
            // response.
            UpdateTeamMember(scriptData);

            if (response.HasErrors)
            {
                // There won't be any success here
                return;
            }

            UpdateMyTeam(scriptData, true);
            UpdateTeamCreationCost(scriptData, true);
            UpdateMaxTeamMemberCount(scriptData, true);
            TournamentUtilities.SetTournamentEndTimesFromResponse(scriptData);

            // Overwritten only when present; otherwise the previous value stays (false after
            // Reset).
            bool? tempBool = scriptData.GetBoolean("restrictInternationalTeamNames");
            if (tempBool != null)
            {
                RestrictInternationalTeamNames = (bool)tempBool;
            }

            result.Copy(MyTeamCache.CachedResult);
        });
    }

    /// <summary>
    /// Creates a team if possible using CreateTeam CloudCode endpoint
    /// If CreateTeam does not return team data or other query complications happen then error is set and false returned
    /// On success the team is set.
    /// </summary>
    /// <param name="result">Outputs whether or not the process passed, and what went wrong if it didn't</param>
    /// <param name="name">The name to give to the newly formed team</param>
    /// <param name="expectedPrice">The price the user thinks everything is, used for verification and to ensure the user isn't trying to cheat or trick</param>
    /// <returns>result contains any info related to success of call</returns>
    public static IEnumerator CreateTeam(TeamCreateResult result, string name, int expectedPrice)
    {
        // Refused locally when TeamId is set, without contacting the server.
        if (IsTeamMember)
        {
            SetError(result, TeamResultError.AlreadyTeamMember, "TEXT_TEAMS_ALREADY_TEAM_MEMBER");
            yield break;
        }

        // The stripped name is what the server receives and what the team will be named.
        StringExtensions.RemoveSurrogatePairs(ref name);

        // Shows an overlay while waiting for the server
        yield return new LogEventRequest()
            .SetEventKey("TeamCreate")
            .SetEventAttribute("expectedPrice", expectedPrice)
            .SetEventAttribute("teamName", name)
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Team_Create)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Team_Create)
            .AwaitResponse(Topic.Teams, ResponseFlags.ShowOverlay, response =>
            {
                GSData scriptData = response.ScriptData;
                if (scriptData == null)
                {
                    Debug.LogWarning(Topic.Teams, "No scriptData received after calling {0}!", "TeamCreate");
                    return;
                }

                UpdateTeamMember(scriptData);

                if (response.HasErrors)
                {
                    // There won't be any success here
                    return;
                }

                // This util will also set the cached team
                if (UpdateMyTeam(scriptData, false))
                {
                    // Server sends the new currency balances
                    CurrencyManager.UpdateBalances(scriptData);

                    result.Team = MyTeamCache.CachedResult.Team;
                    result.Success = true;

                    // Team membership changed, so the leaderboards need refreshing
                    ForceMyTeamLeaderboardRequest();
                    ForceTeamGlobalLeaderboardRequest();
                    // Unknown until a later global leaderboard fetch finds the team's entry.
                    TeamGlobalRank = -1;
                }
                else if (scriptData.ContainsKey("newPrice"))
                {
                    // Balances are refreshed and the server's current price is returned in
                    // NewPrice, the only branch that sets it. The caller can retry CreateTeam with
                    // it as expectedPrice.
                    CurrencyManager.UpdateBalances(scriptData);

                    int newPrice = (int)scriptData.GetInt("newPrice");
                    result.NewPrice = newPrice;
                    SetError(result, TeamResultError.PriceIncorrect);
                }
                else if (scriptData.ContainsKey("insufficientFunds"))
                {
                    // Failure keys are tested in this fixed order, and only the first one present
                    // is reported.
                    SetError(result, TeamResultError.InsufficientFunds);
                }
                else if (scriptData.ContainsKey("duplicateName"))
                {
                    SetError(result, TeamResultError.DuplicateName);
                }
                else if (scriptData.ContainsKey("profaneName"))
                {
                    SetError(result, TeamResultError.ProfaneName);
                }
                else if (scriptData.ContainsKey("emptyName"))
                {
                    SetError(result, TeamResultError.EmptyName);
                }
                else if (scriptData.ContainsKey("invalidCharacters"))
                {
                    SetError(result, TeamResultError.InvalidCharacters);
                }
                else if (scriptData.ContainsKey("tooShort"))
                {
                    SetError(result, TeamResultError.TooShort);
                }
                else if (scriptData.ContainsKey("tooLong"))
                {
                    SetError(result, TeamResultError.TooLong);
                }
                else
                {
                    SetError(result, TeamResultError.UnknownError, "TEXT_TEAMS_UNEXPECTED_ERROR");
                }
            });
    }

    /// <summary>
    /// Joins a team if possible using TeamJoin CloudCode endpoint
    /// If TeamJoin does not return team data or other query complications happen then 'error' is set and false returned.
    /// On success the team is set.
    /// </summary>
    /// <param name="result">Outputs whether or not the process passed, and what went wrong if it didn't</param>
    /// <param name="teamId">The ID of the team to join</param>
    /// <param name="password">The password required for joining the given team (ignored on teams that don't have passwords)</param>
    /// <returns>result contains any info related to success of call</returns>
    public static IEnumerator JoinTeam(TeamResult result, string teamId, string password)
    {
        yield return new LogEventRequest()
            .SetEventKey("TeamJoin")
            .SetEventAttribute("teamId", teamId)
            .SetEventAttribute("password", password)
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Team_Join)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Team_Join)
            .AwaitResponse(Topic.Teams, response =>
            {
                GSData scriptData = response.ScriptData;
                if (scriptData == null)
                {
                    Debug.LogWarning(Topic.Teams, "No scriptData received after calling {0}!", "TeamJoin");
                    return;
                }

                UpdateTeamMember(scriptData);

                if (response.HasErrors)
                {
                    // There won't be any success here
                    return;
                }

                // This util will also set the cached team
                if (UpdateMyTeam(scriptData, true) && scriptData.ContainsKey("joinOk"))
                {
                    ForceMyTeamLeaderboardRequest();
                    ForceTeamGlobalLeaderboardRequest();

                    // Reset for the same reason as in CreateTeam: the new team's rank is known
                    // only after the global leaderboard is fetched again.
                    TeamGlobalRank = -1;

                    result.Team = MyTeamCache.CachedResult.Team;
                    result.Success = true;
                }
                else if (scriptData.ContainsKey("teamIsFull"))
                {
                    SetError(result, TeamResultError.TeamIsFull);
                }
                else if (scriptData.ContainsKey("passwordRequired"))
                {
                    SetError(result, TeamResultError.PasswordRequired);
                }
                else if (scriptData.ContainsKey("passwordIncorrect"))
                {
                    SetError(result, TeamResultError.PasswordIncorrect, "TEXT_TEAMS_PASSWORD_INCORRECT");
                }
                else
                {
                    SetError(result, TeamResultError.UnknownError, "TEXT_TEAMS_UNEXPECTED_ERROR");
                }
            });
    }

    /// <summary>
    /// The next request for the team leaderboard will actually query for results from the server
    /// </summary>
    public static void ForceMyTeamLeaderboardRequest()
    {
        MyTeamLeaderboardCache.ForceNextRequest();
    }

    /// <summary>
    /// Gets active list of user's TeamMembers ordered by their score.
    /// </summary>
    /// <param name="result">Outputs whether or not the process passed, and what went wrong if it didn't</param>
    /// <returns>Any content related to success of call within result</returns>
    public static IEnumerator GetMyTeamLeaderboard(TeamLeaderboardResult result)
    {
        using (new ComponentReferenceScope(MyTeamLeaderboardCache))
        {
            // With no team, the cached leaderboard is not trusted and a request is always made.
            if (TeamId == null)
            {
                Debug.LogWarning(Topic.Teams, "Requesting team leaderboard before user has a team!");
                MyTeamLeaderboardCache.ForceNextRequest();
            }

            yield return MyTeamLeaderboardCache.WaitWhileQuerying();
            if (MyTeamLeaderboardCache.UseCachedResult)
            {
                result.Copy(MyTeamLeaderboardCache.CachedResult);
                yield break;
            }

            yield return new LogEventRequest()
                .SetEventKey("TeamGetLeaderboard")
                .SetEventAttribute("wantTeam", "True")
                .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Team_GetLeaderboard)
                .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Team_GetLeaderboard)
                .AwaitResponse(Topic.Teams, response =>
                {
                    GSData scriptData = response.ScriptData;
                    if (scriptData == null)
                    {
                        Debug.LogWarning(Topic.Teams, "No scriptData received after calling {0}!", "QueryTeamMemberLeaderboard_1_050");
                        return;
                    }

                    UpdateTeamMember(scriptData);

                    if (response.HasErrors)
                    {
                        // There won't be any success here
                        return;
                    }

                    var entriesData = scriptData.GetGSDataList("Entries");
                    var entries = new List<TeamMemberLeaderboardEntry>();
                    foreach (GSData entryData in entriesData)
                    {
                        entries.Add(TeamMemberLeaderboardEntry.FromServer(entryData));
                    }

                    // Stored in the cache before copying, so the result gets the same list the
                    // cache holds.
                    MyTeamLeaderboardCache.Success(cachedResult => cachedResult.Entries = entries);

                    result.Copy(MyTeamLeaderboardCache.CachedResult);
                });
        }
    }

    /// <summary>
    /// Removes the user from their team if they have one.
    /// On success the user's team is removed.
    /// </summary>
    /// <param name="result">Outputs whether or not the process passed, and what went wrong if it didn't</param>
    /// <returns>result contains any info related to success of call</returns>
    public static IEnumerator LeaveTeam(TeamLeaveResult result)
    {
        yield return new LogEventRequest()
            .SetEventKey("TeamLeave")
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Team_Leave)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Team_Leave)
            .AwaitResponse(Topic.Teams, response =>
            {
                GSData scriptData = response.ScriptData;
                if (scriptData == null)
                {
                    Debug.LogWarning(Topic.Teams, "No scriptData received after calling {0}!", "TeamLeave");
                    return;
                }

                if (response.HasErrors)
                {
                    // There won't be any success here
                    return;
                }

                // Captured before UpdateMyTeam replaces the cached team; read afterwards it would
                // be the team from the leave response.
                result.OldTeam = MyTeamCache.CachedResult.Team;
                UpdateMyTeam(scriptData, true);

                ForceMyTeamLeaderboardRequest();
                TeamGlobalRank = -1;

                result.Success = true;
            });
    }

    /// <summary>
    /// Changes the password of the user's current team, if the user is allowed to.
    /// </summary>
    /// <param name="result">Outputs whether or not the process passed, and what went wrong if it didn't</param>
    /// <param name="newPassword">The new password to attempt setting the team to</param>
    /// <returns>result contains any info related to success of call</returns>
    public static IEnumerator ChangeTeamPassword(Result result, string newPassword)
    {
        yield return new LogEventRequest()
            .SetEventKey("TeamChangePassword")
            .SetEventAttribute("newPassword", newPassword)
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Team_ChangePassword)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Team_ChangePassword)
            .AwaitResponse(Topic.Teams, ResponseFlags.AllowEmpty | ResponseFlags.ShowOverlay, response =>
            {
                // No scriptData is read here; success depends only on HasErrors.
                if (response.HasErrors)
                {
                    // There won't be any success here
                    SetError(result, TeamResultError.UnknownError, "TEXT_TEAMS_UNEXPECTED_ERROR");
                    return;
                }

                result.Success = true;
            });
    }

    /// <summary>
    /// Changes the team's message if possible using TeamChangeMessage CloudCode endpoint
    /// If TeamChangeMessage does not return team data or other query complications happens then error is set and false returned
    /// On success the team message is changed on client
    /// </summary>
    /// <param name="result">Outputs whether or not the process passed, and what went wrong if it didn't</param>
    /// <param name="message">The new message to set on the team's profile</param>
    /// <returns>result contains any info related to success of call</returns>
    public static IEnumerator ChangeTeamMessage(Result result, string message)
    {
        // Stripped before the comparison below so it matches the cached message, which
        // UpdateMyTeam and GetMessages also store stripped. The comparison reads the cached Team,
        // so this requires the user's team to be in the cache.
        StringExtensions.RemoveSurrogatePairs(ref message);

        // Don't bother changing server side, equals means Error Server Side
        if (message == MyTeamCache.CachedResult.Team.Message)
        {
            result.Success = true;
            yield break;
        }

        yield return new LogEventRequest()
            .SetEventKey("TeamChangeMessage")
            .SetEventAttribute("newMessage", message)
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Team_ChangeMessage)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Team_ChangeMessage)
            .AwaitResponse(Topic.Teams, response =>
            {
                var scriptData = response.ScriptData;
                if (scriptData == null)
                {
                    Debug.LogWarning(Topic.Teams, "No scriptData received after calling {0}!", "TeamChangeMessage");
                    return;
                }

                UpdateTeamMember(scriptData);

                if (response.HasErrors)
                {
                    // There won't be any success here
                    SetError(result, TeamResultError.UnknownError, "TEXT_TEAMS_UNEXPECTED_ERROR");
                    return;
                }

                if (scriptData == null)
                {
                    Debug.LogWarning(Topic.Teams, "No scriptData received after calling ChangeTeamMessage!");
                    SetError(result, TeamResultError.UnknownError, "TEXT_TEAMS_UNEXPECTED_ERROR");
                    return;
                }

                if (scriptData.ContainsKey("MESSAGE_TOO_LONG"))
                {
                    SetError(result, TeamResultError.MessageTooLong, "TEXT_TEAMS_ERROR_MESSAGE_TOO_LONG");
                    return;
                }

                if (!UpdateMyTeam(scriptData, true))
                {
                    SetError(result, TeamResultError.UnknownError, "TEXT_TEAMS_UNEXPECTED_ERROR");
                    return;
                }

                result.Success = true;
            });
    }

    /// <summary>
    /// Handles team message updates pushed by the server, updating the cached team message and the teams screen if it is open.
    /// </summary>
    /// <param name="message">Incoming message to process</param>
    static void GetMessages(ScriptMessage message)
    {
        // Only "TeamMessage" pushes that carry data are handled; everything else on the shared
        // listener is ignored.
        if (message.ExtCode != "TeamMessage" || message.Data == null)
        {
            return;
        }

        var myTeam = MyTeamCache.CachedResult;
        // Before the team has been fetched the push is dropped, not stored for later.
        if (!myTeam.Success)
        {
            // We haven't got the user's team yet
            return;
        }
        var team = myTeam.Team;
        if (team == null)
        {
            return;
        }

        // Changes the cached Team object in place, so any result that copied this Team sees the
        // new message. A missing "message" becomes an empty string, not null.
        team.Message = message.Data.GetString("message") ?? string.Empty;
        StringExtensions.RemoveSurrogatePairs(ref team.Message);

        var screen = ScreenManager.FindScreen<TeamsScreen>();
        if (screen != null)
        {
            screen.SetTeamMessage(team.Message);
        }
    }

    /// <summary>
    /// Makes the specified member an admin if possible
    /// If MakeAdmin does not return team data or other query complications happen then 'error' is set and false returned.
    /// On success team refreshes, so UI might want to recheck what options are available.
    /// </summary>
    /// <param name="result">Outputs whether or not the process passed, and what went wrong if it didn't</param>
    /// <param name="memberId">userId of the user we want to promote to admin</param>
    /// <returns>result contains any info related to success of call</returns>
    public static IEnumerator MakeAdmin(Result result, string memberId)
    {
        yield return new LogEventRequest()
            .SetEventKey("TeamMakeAdmin")
            .SetEventAttribute("memberId", memberId)
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Team_MakeAdmin)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Team_MakeAdmin)
            .AwaitResponse(Topic.Teams, ResponseFlags.AllowEmpty | ResponseFlags.ShowOverlay, response =>
            {
                GSData scriptData = response.ScriptData;
                if (scriptData == null)
                {
                    Debug.LogWarning(Topic.Teams, "No scriptData received after calling {0}!", "TeamMakeAdmin");
                    return;
                }

                UpdateTeamMember(scriptData);

                if (response.HasErrors)
                {
                    // There won't be any success here
                    SetError(result, TeamResultError.UnknownError, "TEXT_TEAMS_UNEXPECTED_ERROR");
                    return;
                }

                // The team is refreshed from the response so the cached team reflects the change.
                UpdateMyTeam(scriptData, true);

                result.Success = true;
            });
    }

    /// <summary>
    /// Kicks a team member from the team if possible
    /// If KickMember does not return team data or other query complications happen then 'error' is set and false returned.
    /// On success the member is removed from the team.
    /// </summary>
    /// <param name="result">Outputs whether or not the process passed, and what went wrong if it didn't</param>
    /// <param name="memberId">unique id of the team member to kick</param>
    /// <returns>result contains any info related to success of call</returns>
    public static IEnumerator KickMember(Result result, string memberId)
    {
        yield return new LogEventRequest()
            .SetEventKey("TeamKickMember")
            .SetEventAttribute("memberId", memberId)
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Team_KickMember)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Team_KickMember)
            .AwaitResponse(Topic.Teams, ResponseFlags.AllowEmpty | ResponseFlags.ShowOverlay, response =>
            {
                GSData scriptData = response.ScriptData;
                if (scriptData == null)
                {
                    Debug.LogWarning(Topic.Teams, "No scriptData received after calling {0}!", "TeamKickMember");
                    return;
                }

                UpdateTeamMember(scriptData);

                if (response.HasErrors)
                {
                    // There won't be any success here
                    SetError(result, TeamResultError.UnknownError, "TEXT_TEAMS_UNEXPECTED_ERROR");
                    return;
                }

                UpdateMyTeam(scriptData, true);

                // Also remove from the cached leaderboard
                TeamLeaderboardResult cache = MyTeamLeaderboardCache.CachedResult;
                if (cache.Success)
                {
                    // The cached list is edited in place instead of refetched. Every
                    // TeamLeaderboardResult copied from this cache shares the list and sees the
                    // removal.
                    cache.Entries.RemoveAll(entry => entry.UserId == memberId);
                }

                // Kicking members can change the team ranks
                GetTeamRequestCacheByTournamentIndex(TournamentUtilities.GetCurrentTournament()).ForceNextRequest();

                result.Success = true;
            });
    }

    /// <summary>
    /// The next request for the global team leaderboard will actually query for results from the server
    /// </summary>
    public static void ForceTeamGlobalLeaderboardRequest()
    {
        GetTeamRequestCacheByTournamentIndex(TournamentUtilities.GetCurrentTournament()).ForceNextRequest();
    }

    /// <summary>
    /// Gets the global team leaderboard stored in cache (by TournamentIndex), fetching new results to the cache when needed
    /// </summary>
    /// <param name="result">Outputs whether or not the process passed, and what went wrong if it didn't</param>
    /// <param name="tournamentIndex">The tournament whose global leaderboard to get</param>
    /// <returns>result contains any info related to success of call</returns>
    public static IEnumerator GetTeamsLeaderboard(TeamsLeaderboardResult result, int tournamentIndex)
    {
        // Each tournament has its own cache, created on first use. The cache object is captured
        // here, so a response arriving after a Reset is stored in the cache of the replaced
        // dictionary, not the new one.
        var cache = GetTeamRequestCacheByTournamentIndex(tournamentIndex);
        using (new ComponentReferenceScope(cache))
        {
            yield return cache.WaitWhileQuerying();
            if (cache.UseCachedResult)
            {
                result.Copy(cache.CachedResult);
                yield break;
            }

            var query = QueryTeamGlobalLeaderboard._1__050;
            string leaderboardName = query.Name;
            string eventKey = query.Code;

            yield return new LogEventRequest()
                .SetEventKey("TeamGetTeamGlobalLeaderboard")
                .SetEventAttribute("databaseCode", leaderboardName)
                .SetEventAttribute("eventCode", eventKey)
                .SetEventAttribute("tournamentIndex", tournamentIndex)
                .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Team_GetLeaderboard)
                .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Team_GetLeaderboard)
                .AwaitResponse(Topic.Teams, response =>
                {
                    GSData scriptData = response.ScriptData;
                    if (scriptData == null)
                    {
                        Debug.LogWarning(Topic.Teams, "No scriptData received after calling {0}!", "QueryTeamGlobalLeaderboard_1_050");
                        return;
                    }

                    UpdateTeamMember(scriptData);

                    if (response.HasErrors)
                    {
                        // There won't be any success here
                        return;
                    }

                    var entriesData = scriptData.GetGSDataList("Entries");
                    var entries = new List<TeamsLeaderboardEntry>();
                    foreach (GSData entryData in entriesData)
                    {
                        entries.Add(TeamsLeaderboardEntry.FromServer(entryData));
                    }

                    // Stored before the rank lookup below, and the result shares this list with
                    // the cache.
                    cache.Success(cachedResult => cachedResult.Entries = entries);

                    // Get my ranking, if I have a team
                    if (!string.IsNullOrEmpty(TeamId))
                    {
                        var myEntry = entries.Find(entry => entry.TeamId == TeamId);
                        if (myEntry != null)
                        {
                            TeamGlobalRank = myEntry.Rank;
                        }
                    }

                    result.Copy(cache.CachedResult);
                });
        }
    }

    /// <summary>
    /// Gets a team's reward prize information
    /// </summary>
    /// <param name="result">Outputs whether or not the process passed, and what went wrong if it didn't</param>
    public static IEnumerator GetTeamPrizes(TeamPrizesResult result)
    {
        // Prizes always come from the previous tournament. The single prize cache isn't keyed by
        // tournament, so another tournament's prizes appear only once the cache stops serving its
        // result, for example after Reset.
        var tournamentIndex = TournamentUtilities.GetPreviousTournament();

        using (new ComponentReferenceScope(TeamPrizesCache))
        {
            yield return TeamPrizesCache.WaitWhileQuerying();
            if (TeamPrizesCache.UseCachedResult)
            {
                result.Copy(TeamPrizesCache.CachedResult);
                yield break;
            }

            yield return new LogEventRequest()
                .SetEventKey("TeamGetPrizes")
                .SetEventAttribute("tournamentIndex", (int)tournamentIndex)
                .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Team_GetPrizes)
                .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Team_GetPrizes)
                .AwaitResponse(Topic.Teams, response =>
                {
                    GSData scriptData = response.ScriptData;
                    if (scriptData == null)
                    {
                        Debug.LogWarning(Topic.Teams, "No scriptData received after calling {0}!", "TeamGetPrizes");
                        return;
                    }

                    UpdateTeamPrizes(scriptData);

                    if (response.HasErrors)
                    {
                        // There won't be any success here
                        return;
                    }

                    var prizesData = scriptData.GetGSDataList("teamPrizes");
                    var extractedPrizes = new List<EventPrize>();

                    foreach (GSData prizeData in prizesData)
                    {
                        EventPrize prize = new EventPrize();
                        prize.Extract(prizeData);

                        extractedPrizes.Add(prize);
                    }

                    TeamPrizesCache.Success(cachedResult => cachedResult.Prizes = extractedPrizes);

                    result.Copy(TeamPrizesCache.CachedResult);
                });
        }
    }

    static TeamRequestCache<TeamsLeaderboardResult> GetTeamRequestCacheByTournamentIndex(int tournamentIndex)
    {
        TeamRequestCache<TeamsLeaderboardResult> result = null;
        // Never returns null: an unknown index gets a fresh cache using CacheTimeout.
        if (!TeamGlobalLeaderboardCache.TryGetValue(tournamentIndex, out result))
        {
            TeamGlobalLeaderboardCache.Add(tournamentIndex, new TeamRequestCache<TeamsLeaderboardResult>(CacheTimeout));
        }

        return TeamGlobalLeaderboardCache[tournamentIndex];
    }

    /// <summary>
    /// Returns whether or not two string terms are equal, treating (null) and (empty) strings as equal to each other
    /// </summary>
    static bool SearchTermsEqual(string lhs, string rhs)
    {
        return lhs == rhs || (string.IsNullOrEmpty(lhs) && string.IsNullOrEmpty(rhs));
    }

    /// <summary>
    /// Queries the TeamSearch for teams matching the text as a name.
    /// Logged using TeamSearch CloudCode endpoint.
    /// </summary>
    /// <param name="result">Outputs whether or not the process passed, and what went wrong if it didn't</param>
    /// <param name="searchString">Text to search for, represented as name to find within team names</param>
    /// <param name="offset">Starting position within the searched teams at which will return results</param>
    /// <returns>result contains any info related to success of call</returns>
    public static IEnumerator FindTeams(TeamListResult result, string searchString, long offset)
    {
        // A new term or a new offset forces a request; the same term and offset reuse the cached
        // page. Null and "" count as the same term.
        if (!SearchTermsEqual(searchString, TeamSearchLastTerm) || offset != TeamSearchLastOffset)
        {
            TeamSearchCache.ForceNextRequest();
        }

        yield return TeamSearchCache.WaitWhileQuerying(aggressive: true);
        if (TeamSearchCache.UseCachedResult)
        {
            result.Copy(TeamSearchCache.CachedResult);
            yield break;
        }

        yield return new LogEventRequest()
            .SetEventKey("TeamSearch")
            .SetEventAttribute("searchString", searchString)
            .SetEventAttribute("offset", offset)
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Team_Search)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Team_Search)
            .AwaitResponse(Topic.Teams, response =>
            {
                GSData scriptData = response.ScriptData;
                if (scriptData == null)
                {
                    Debug.LogWarning(Topic.Teams, "No scriptData received after calling {0}!", "TeamSearch");
                    return;
                }

                if (response.HasErrors)
                {
                    // There won't be any success here
                    return;
                }

                var foundTeamsData = scriptData.GetGSDataList("foundTeams");
                // A missing list stores null Teams in the cache, which the debug panel checks for.
                var teams = foundTeamsData != null ? GSDataExtensions.ToObjectList<FoundTeam>(foundTeamsData) : null;

                if (teams != null)
                {
                    foreach (FoundTeam team in teams)
                    {
                        // Null entries stay in the list but are skipped here.
                        if (team != null)
                        {
                            StringExtensions.RemoveSurrogatePairs(ref team.Name);
                            StringExtensions.RemoveSurrogatePairs(ref team.Message);
                        }
                    }
                }

                TeamSearchCache.Success(cachedResult => cachedResult.Teams = teams);

                // Recorded only after a successful response. After a failed search the stored term
                // and offset are unchanged, so retrying the same search still forces a request.
                TeamSearchLastTerm = searchString;
                TeamSearchLastOffset = offset;

                long? countTeams = scriptData.GetLong("countTeams");
                // A missing count sets TeamCount to 0 rather than keeping the previous value.
                TeamCount = (countTeams == null) ? 0 : (long)countTeams;

                result.Copy(TeamSearchCache.CachedResult);
            });
    }
    #endregion

    #region Wager->Points Functions
    /// <summary>
    /// Static table of all possible wagers and the matching number of team points they generate
    /// </summary>
    static Dictionary<long, int> TeamPointsFromWager = new Dictionary<long, int>
    {
        { 25L,          0 },
        { 100L,       100 },
        { 500L,       200 },
        { 2000L,      300 },
        { 10000L,     500 },
        { 50000L,     600 },
        { 200000L,    700 },
        { 1000000L,  1000 },
        { 5000000L,  1500 }
    };

    /// <summary>
    /// Returns the amount of points the given wager is worth to Team leaderboards
    /// </summary>
    /// <param name="wager">the wager to figure out the team points of</param>
    /// <returns>The matching points from the table above, or 0 (logged as an error) if the wager isn't in it</returns>
    public static int GetTeamPointsByWager(long wager)
    {
        int result;

        // Exact matches only. A wager of 100 gives 100 points, while 150 gives 0 and logs an
        // error. A wager of 25 maps to 0 as a valid entry, with no log.
        if (TeamPointsFromWager.TryGetValue(wager, out result))
        {
            return result;
        }

        int defaultTeamPointResult = 0; // 0 is minimal valid result, while it theoretically will never happen
        Debug.LogError(Topic.Teams, "Converting wager to team points: no exact match for wager of {0}, returning: {1}", wager, defaultTeamPointResult);
        return defaultTeamPointResult;
    }

    /// <summary>
    /// Static table of all possible car classes and their matching Pro Pack installation size, to the amount of bonus points they'd generate
    /// </summary>
    static Dictionary<string, int[]> TeamPointBonusByClass = new Dictionary<string, int[]>
    {
        { "C", new[] {200, 300} },
        { "B", new[] {400, 600} },
        { "A", new[] {1000, 1500} },
        { "S", new[] {2000, 4000} }
        };

    /// <summary>
    /// Returns the team point bonus for the given wager player has installed the given Pro Pack size for the given class - with convenient self proofing
    /// </summary>
    /// <param name="wager">The current wager being participated in</param>
    /// <param name="carClass">The two-or-one letter class of the car the wager is being participated in (car class, not bracket)</param>
    /// <param name="installedProPack">Integer representing the size of the Pro Pack installed (0 is no Pro Pack installed, 1 is small, 2 is large.</param>
    /// <returns>A number of bonus team points; 0 is valid (e.g. no Pro Pack or too low a wager)!</returns>
    public static int GetProPackTeamPointBonusByClass(long wager, string carClass, int installedProPack)
    {
        // Example: wager 500, class "A" and pack 2 give 1500; the same with pack 1 gives 1000. A
        // wager of 25 gives 0 whatever pack is installed.
        if (installedProPack == 0 || wager < 100L)
        {
            return 0; // No Pro Pack installed, or the wager is too low
        }

        // Any value of 1 or less that gets past the 0 check, including negatives, picks the small
        // bonus; 2 and above pick the large one.
        int packLevelIndex = installedProPack <= 1 ? 0 : 1; // Small pack, everything else is large

        // The dictionary uses the default ordinal, case-sensitive string comparison, so "a" is not
        // found.
        if (!TeamPointBonusByClass.ContainsKey(carClass))
        {
            Debug.LogError(Topic.Teams, "TeamPointBonusByClass doesn't contain bonuses for Class {0}?!", carClass);
            return 0;
        }
        // Guards the index-1 read below against an array that is too short.
        if (TeamPointBonusByClass[carClass].Length < 2)
        {
            Debug.LogError(Topic.Teams, "The array in TeamPointBonusByClass[{0}] contains too few entries ({1})?!", carClass, TeamPointBonusByClass[carClass].Length);
            return 0;
        }

        return TeamPointBonusByClass[carClass][packLevelIndex];
    }
    #endregion

    #region Private Functions
    /// <summary>
    /// Sets the Result's failure information to constitute an error
    /// </summary>
    /// <param name="result">Result on which an error occurred</param>
    /// <param name="errorType">What actually happened to make this an error, consult with the UI for what this should be</param>
    /// <param name="errorLoctag">Loctag for the error, if any</param>
    static void SetError(Result result, TeamResultError errorType, string errorLoctag = null)
    {
        // All three fields are overwritten, so a null loctag clears any earlier one.
        result.Success = false;
        result.Error = errorType;
        result.ErrorLoctag = errorLoctag;
    }
    #endregion
}
