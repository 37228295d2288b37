/*
 * The crews screen hosting a tabbed layout. It picks the starting tab from team membership and
 * keeps the navbar in crew mode every frame. It shows the help buttons only on two tabs and hides
 * the Last Tournament tab until a tournament after the first exists. Focusing refreshes all
 * panels, and destroying the screen hands the navbar CurrentRaceEventBase.
 */
using UnityEngine;
using UnityEngine.UI;

public class TeamsScreen : UIScreen
{
    [SerializeField]
    private TabbedLayoutGroup TabLayout;

    [SerializeField]
    private GameObject HelpButtons;

    private TabbedLayoutGroupTab LastTournamentTab;

    protected override void Awake()
    {
        if (TeamManager.IsTeamMember)
        {
            // Members start on panel 2 and non-members on panel 3. This is set before base.Awake
            // runs.
            TabLayout.InitialPanel = 2; //My Team
        }
        else
        {
            TabLayout.InitialPanel = 3; //Find Team
        }

        // The Last Tournament tab is looked up once here and null-checked on each later visibility
        // update.
        LastTournamentTab = TabLayout.GetTabPanelPair("Team Leaderboard").GetTabByIdentifier("Last Tournament");
        UpdateLastTournamentTabVisibility();
        
        base.Awake();
    }

    protected override void Start()
    {
        Ftue.SetFlag(eOnboardingFlag.TeamsScreenSeen);
        SetNavbarToCrewScreenMode();
        
        base.Start();
    }

    public override void Focused(bool nowFocused)
    {
        base.Focused(nowFocused);
        TabLayout.RefreshPanels();
    }

    protected override void Update()
    {
        base.Update();

        // Re-applies crew mode on any frame where the navbar has left it.
        if (!NavbarManager.Navbar.IsInCrewScreenMode)
        {
            SetNavbarToCrewScreenMode();
        }

        // The help buttons appear only when the active tab matches the Prizes or Find Crew
        // identifiers.
        if (TabLayout.GetActiveTab().CompareIdentifier("Prizes", "Find Crew"))
        {
            HelpButtons.SetActive(true);
        }
        else
        {
            HelpButtons.SetActive(false);
        }

        UpdateLastTournamentTabVisibility();
    }

    private void UpdateLastTournamentTabVisibility()
    {
        if (LastTournamentTab != null)
        {
            // The tab is toggled only when its state must change. If the current tournament is at
            // or before the first one it is hidden, since there is no earlier tournament to show;
            // otherwise it is shown.
            if( LastTournamentTab.gameObject.activeSelf  
                && TournamentUtilities.GetCurrentTournament() <= TournamentUtilities.GetFirstTournament())
            {
                LastTournamentTab.gameObject.SetActive(false);
            }
            else if(!LastTournamentTab.gameObject.activeSelf 
                 && TournamentUtilities.GetCurrentTournament() > TournamentUtilities.GetFirstTournament())
            {
                LastTournamentTab.gameObject.SetActive(true);
            }   
        }
    }

    private void SetNavbarToCrewScreenMode()
    {
        NavbarManager.Navbar.RaceEventChanged(RaceEventManager.CurrentRaceEvent);
    }

    public void SetTeamMessage(string teamMessage)
    { 
        // Inactive children are included, so the message reaches the My Team panel even when its
        // tab is hidden. Nothing happens if no such panel exists.
        var myTeamPanel = GetComponentInChildren<MyTeamPanel>(true);
        if(myTeamPanel != null)
        {
            myTeamPanel.SetTeamMessage(teamMessage);
        }
    }

    protected override void OnDestroy()
    {
        // Gives the navbar CurrentRaceEventBase, not the CurrentRaceEvent used for crew mode.
        NavbarManager.Navbar.RaceEventChanged(RaceEventManager.CurrentRaceEventBase);
        base.OnDestroy();
    }

    public void UI_Help()
    {
        HutchSingleton<HutchSupport>.Get.ShowFAQSection(HutchSupport.eHelpshiftSection.crews);
    }

    public void UI_Discuss()
    {
        AnalyticsManager.OnKTPlay("TeamsScreen");
        KTPlay.OpenDeepLink("KTRL.1501855473");
    }
}
