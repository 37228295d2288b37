using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;

// This script is responsible for controlling which tabbed panel is active
// As well as performing initial setup
[AddComponentMenu("Layout/Tabbed Layout Group")]

public class TabbedLayoutGroup : MonoBehaviour
{
    /// <summary>
    /// Pairs one panel with the tabs that select it. Several tabs can show the same panel, each
    /// with its own tab index.
    /// </summary>
    [Serializable]
    public class TabPanelPair
    {
        public TabbedLayoutGroupTab[] Tabs;
        public TabbedLayoutGroupPanel Panel;      

        public TabbedLayoutGroupTab GetTabByIdentifier(string tabIdentifier)
        {
            // Returns the first tab whose identifier matches, or null.
            return Array.Find(Tabs, tab => tab.CompareIdentifier(tabIdentifier));
        }

    }
    
    public int InitialPanel = 0; //index of the panel you want to be active on load
    public int InitialTab = 0; //index of the tab whose panel you want to be active on load
    [HideInInspector]
    public bool TabsLocked = false; //Should the panel and tab selections be locked. Mainly added to prevent changing tabs while rewarded videos are playing

    private bool RetryUpdatingTabs = false;

    public int ActivePanel { get; private set; }
    public int ActiveTab { get; private set; }

    [SerializeField]
    private TabPanelPair[] TabsAndPanels;

    void Awake()
    {
        //Run through the tab/panel pairs adding each tab to the tab's OnClick event
        for (int x = 0; x < TabsAndPanels.Length; ++x)
        {
            var tabPanelPair = TabsAndPanels[x];
            // Classifies the pair: both parts missing is an error, and one part missing disables
            // the other.
            bool areAllTabsNull = true;
            bool isPanelNull = tabPanelPair.Panel == null;

            foreach(var tab in tabPanelPair.Tabs){
                if(tab != null)
                {
                    areAllTabsNull = false;
                    break;
                }
            }

            if (areAllTabsNull && isPanelNull != false)
            {
                Debug.LogError(Topic.UI_TABS, "The {0} entry of this TabbedLayoutGroup has a null panel and a set of null tabs!",
                    (x + 1).AppendOrdinal());
                // Skipped pairs get no click listeners and no parent link.
                continue;
            }
            else if (areAllTabsNull && !isPanelNull)
            {
                Debug.LogWarning(Topic.UI_TABS, "The {0} entry of this TabbedLayoutGroup has a set of null tabs. Disabling the associated panel.",
                    (x + 1).AppendOrdinal());

                tabPanelPair.Panel.gameObject.SetActive(false);
                continue;

            }
            else if (!areAllTabsNull && isPanelNull != false)
            {
                Debug.LogWarning(Topic.UI_TABS, "The {0} entry of this TabbedLayoutGroup has a null panel. Disabling its assoicated tabs.",
                    (x + 1).AppendOrdinal());

                foreach (var tab in tabPanelPair.Tabs)
                {
                    tab.interactable = false;
                }
                //no need to continue since the tabs reference a null panel. they will not persist if missing a panel.
                //or they are a null set, meaning there's nothing to do.
                continue;
            }

            // These copies give each lambda its own panel and tab index instead of the shared loop
            // variables.
            var newPanelIndex = x;
            for (int y = 0; y < tabPanelPair.Tabs.Length; y++)
            {
                var tab = tabPanelPair.Tabs[y];
                var newTabIndex = y;

                //Add new tab switch events
                tab.onClick.AddListener(() =>
                {
                    NewTabSelected(newPanelIndex, newTabIndex);
                });
            }

            tabPanelPair.Panel.ParentTabbedLayoutGroup = this;
        }

        //Set the initial active panel and tab using the indices supplied by the user
        ActivePanel = InitialPanel;
        ActiveTab = InitialTab;
    }

    /// <summary>
    /// Runs after Awake on the first enable and again on every re-enable, so the visuals match
    /// ActivePanel and ActiveTab.
    /// </summary>
    void OnEnable()
    {
        //Update all the active state of all the tabs and panels in the group
        UpdateTabs();
        UpdatePanels();
    }

    public void NewTabSelected(int panelIndex)
    {
        NewTabSelected(panelIndex, 0);
    }

    public void NewTabSelected(int panelIndex, int tabIndex)
    {
        // Clicks made while locked are dropped, not queued.
        if (TabsLocked)
            return;

        // Reselecting the tab that is already active does nothing.
        if (panelIndex != ActivePanel || tabIndex != ActiveTab)
        {
            ActivePanel = panelIndex;
            ActiveTab = tabIndex;

            UpdateTabs();
            UpdatePanels();
        }

    }

    /// <summary>
    /// A null or empty array refreshes every panel. Otherwise only the listed indices are
    /// refreshed, and indices outside the array are ignored.
    /// </summary>
    public void RefreshPanels(int[] panelIndicesToRefresh = null) //Default value is a way to refresh all the panels
    {
        // Look in the array for the panels with the matching indexes and refresh them
        for(int i = 0; i < TabsAndPanels.Length; i+=1)
        {

            if (panelIndicesToRefresh != null && panelIndicesToRefresh.Length > 0 && !Array.Exists(panelIndicesToRefresh, x => x == i))
                continue;

            TabbedLayoutGroupPanel panel = TabsAndPanels[i].Panel;
            panel.Refresh();
        }

    }

    private void UpdateTabs()
    {
        bool allTabsDidUpdate = true;

        for (int x = 0; x < TabsAndPanels.Length; ++x)
        {
            TabPanelPair tabPanelPair = TabsAndPanels[x];

            for (int y = 0; y < tabPanelPair.Tabs.Length; ++y)
            {
                TabbedLayoutGroupTab tab = tabPanelPair.Tabs[y];
                bool isCurrentTabSelected = x == ActivePanel && y == ActiveTab;
                // An Animator that is missing or not yet initialised cannot take parameters, so
                // the tab is retried from Update.
                Animator anim = tab.GetComponent<Animator>();
                if (anim != null && anim.isInitialized)
                {
                    anim.SetBool("Selected", isCurrentTabSelected);
                }
                else
                {
                    //Animator has been removed from the tab, we can't set the animation state here
                    //so make sure our retry is true
                    allTabsDidUpdate = false;
                }
            }
        }

        // Update keeps calling UpdateTabs every frame until every tab's Animator has taken the
        // state.
        RetryUpdatingTabs = !allTabsDidUpdate;

    }

    private void UpdatePanels()
    {

        for (int i = 0; i < TabsAndPanels.Length; ++i)
        {
            TabPanelPair tabPanelPair = TabsAndPanels[i];
            bool isPanelActive = i == ActivePanel;
            // Only the active panel stays enabled. Focused passes each panel its state and the
            // active tab index.
            tabPanelPair.Panel.gameObject.SetActive(isPanelActive);
            tabPanelPair.Panel.Focused(isPanelActive, ActiveTab);
        }

    }

    private void Update()
    {
        if (RetryUpdatingTabs)
        {
            UpdateTabs();
        }
    }

    public TabPanelPair GetActivePanel()
    {
        return GetTabPanelPair(ActivePanel);
    }

    public TabbedLayoutGroupTab GetActiveTab()
    {
        // Unlike GetActivePanel, this indexes directly, so it needs a valid ActivePanel and
        // ActiveTab.
        return GetTabPanelPair(ActivePanel).Tabs[ActiveTab];
    }

    public TabPanelPair GetTabPanelPair(int index)
    {
        // Returns null for any index outside the array.
        if (index < 0 || index > TabsAndPanels.Length - 1)
        {
            return null;
        }
        return TabsAndPanels[index];
    }

    public TabPanelPair GetTabPanelPair(string panelIdentifier)
    {
        // Returns the first pair whose panel identifier matches, or null.
        return Array.Find(TabsAndPanels, element => element.Panel.Identifier == panelIdentifier);
    }
}
