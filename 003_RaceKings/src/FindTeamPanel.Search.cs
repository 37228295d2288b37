using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class FindTeamPanel
{
  /// <summary>
  /// Searches the server for teams whose names match searchString (all teams when empty) and lists them, replacing the previous results
  /// </summary>
  private IEnumerator FindTeam(string searchString)
  {
    if (this.Searching)
      yield break;
    this.Searching = true;
    using (new GenericGuard(() => this.Searching = false))
    {
      if (searchString.Length > 0 && searchString.Length < TeamManager.MinimumTeamSearchLength)
        yield break;

      TeamManager.TeamListResult result = new TeamManager.TeamListResult();
      yield return CoroutineHelper.StartCoroutine(TeamManager.FindTeams(result, searchString, this.Offset));
      if (this == null)
        yield break;

      if (this.TeamList == null)
        this.TeamList = new List<TeamSearchListEntry>();
      foreach (TeamSearchListEntry oldEntry in this.TeamList)
        Object.Destroy(oldEntry.gameObject);
      this.TeamList.Clear();

      if (!result.Success || result.Teams == null)
      {
        Debug.LogWarning(Topic.Teams, "Team search for {0} failed: {1}", StringExtensions.Quote(searchString, false, false), result);
        GenericDialogBoxes.ShowGenericServerError(null);
        yield break;
      }

      for (int i = 0; i < result.Teams.Count; i++)
      {
        FoundTeam team = result.Teams[i];
        TeamSearchListEntry entry = Object.Instantiate(this.TeamSearchListEntryTemplate);
        entry.gameObject.SetActive(true);
        entry.transform.SetParent(this.SearchResultList, false);
        entry.Team = team;
        entry.JoinButtonCallback = this.ShowJoinTeamDialog;
        entry.Position.text = (this.Offset + i + 1).ToString();
        entry.TeamName.text = team.Name;
        entry.Background.sprite = i % 2 != 0 ? entry.DarkBanner : entry.LightBanner;
        this.TeamList.Add(entry);
      }
    }
  }
}
