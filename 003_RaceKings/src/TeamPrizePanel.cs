/*
 * A tabbed panel listing team prize bands. Awake primes a fetch, and PopulatePrizeList destroys
 * the previous containers, fetches the team prizes and builds one TeamPrizeContainer per prize.
 * Refresh is skipped while one is running and queued while the panel is inactive. Focusing runs a
 * queued refresh, and losing focus mid-refresh stops it and queues another. Update keeps the
 * section visibility in step with ActiveSection every frame.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class TeamPrizePanel : TabbedLayoutGroupPanel
{
    private enum Section
    {
        Loading,
        Error,
        Prizes
    }

    [SerializeField]
    private GameObject LoadingSection;

    [SerializeField]
    private GameObject ErrorSection;

    [SerializeField]
    private GameObject PrizesSection;
    
    [SerializeField]
    private TeamPrizeContainer PrizeListEntryTemplate;

    [SerializeField]
    private Transform PrizesList;

    private Section ActiveSection;
    private bool Refreshing;
    private bool RefreshQueued;
    private Coroutine PrizeListCoroutine;

    private List<GameObject> PrizeObjectList = new List<GameObject>();

    private void Awake()
    {
        PrizeListEntryTemplate.gameObject.SetActive(false);
        UpdateSectionVisibility();
        // If the panel is not active and enabled at this point, this only sets RefreshQueued, and
        // the fetch waits for the next focus.
        Refresh(); // Prime the PRIZES LIST
    }

    public override void Focused(bool focused, int tabIndex)
    {
        base.Focused(focused, tabIndex);
        UpdateSectionVisibility();
        if (focused)
        {
            if (RefreshQueued)
            {
                Refresh();
            }
        }

        if (!focused)
        {
            if (Refreshing)
            {
                // We've got a refresh in progress but not focusing this panel.
                // Queue another refresh, to happen later.
                StopCoroutine(PrizeListCoroutine);
                Refreshing = false;
                RefreshQueued = true;
            }
        }
    }

    public override void Refresh()
    {
        base.Refresh();

        if (!Refreshing)
        {
            if (isActiveAndEnabled)
            {
                PrizeListCoroutine = StartCoroutine(PopulatePrizeList());
            }
            else
            {
                RefreshQueued = true;
            }
        }
    }

    private void Update()
    {
        UpdateSectionVisibility();
    }

    private void UpdateSectionVisibility()
    {
        LoadingSection.SetActive((ActiveSection == Section.Loading));
        ErrorSection.SetActive((ActiveSection == Section.Error));
        PrizesSection.SetActive((ActiveSection == Section.Prizes));
    }

    private IEnumerator PopulatePrizeList()
    {
        // Keeps the prizes section showing during a re-fetch. Loading is shown only on the first
        // load or after an error.
        if (ActiveSection != Section.Prizes)
        {
            ActiveSection = Section.Loading;
        }

        RefreshQueued = false;
        Refreshing = true;

        // Old containers are destroyed before the fetch, so the list is empty while a refresh is
        // waiting for results.
        foreach(GameObject prizeObject in PrizeObjectList)
        {
            Destroy(prizeObject);
        }
        PrizeObjectList.Clear();

        var teamPrizesResult = new TeamManager.TeamPrizesResult();
        yield return StartCoroutine(TeamManager.GetTeamPrizes(teamPrizesResult));

        if (teamPrizesResult.Success
            && teamPrizesResult.Prizes != null)
        {
            ActiveSection = Section.Prizes;
            UpdateSectionVisibility();

            foreach (EventPrize prize in teamPrizesResult.Prizes)
            {
                // Populate the Team Prize with its info.
                var prizeContainer = Instantiate(PrizeListEntryTemplate.gameObject);
                prizeContainer.SetActive(true);
                prizeContainer.transform.SetParent(PrizesList, false);
                TeamPrizeContainer prizeWidget = prizeContainer.GetComponent<TeamPrizeContainer>();

                prizeWidget.Initialise(prize.PrizeBand);

                PrizeObjectList.Add(prizeContainer);
            }
        }
        else
        {
            // Refreshing is cleared on both the error and the success path, so a later Refresh can
            // start again.
            ActiveSection = Section.Error;
            Refreshing = false;
            yield break;
        }

        Refreshing = false;
    }
}
