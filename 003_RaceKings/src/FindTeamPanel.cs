/*
 * Runs a team-browsing tab where the player searches for teams, joins one and buys a new team with
 * gold. Each frame, Update reads the Searching flag to lock the search button and show the
 * overlay, and redraws the creation cost when TeamManager's value changes. Joining runs
 * ShowJoinTeamDialog, then JoinTeamCoroutine, which may switch to the team-full dialog or to the
 * password dialog; the password dialog calls JoinTeamCoroutine again with the typed password.
 * Creating runs UI_ShowCreateNewTeamDialog, ShowCreateNewTeamDialog and CreateNewTeamCoroutine;
 * that coroutine reopens the dialog after name errors and retries itself after a price change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class FindTeamPanel : TabbedLayoutGroupPanel
{
  [SerializeField]
  private GameObject SearchingOverlay;
  [SerializeField]
  private InputField SearchBox;
  [SerializeField]
  private Button SearchButton;
  [SerializeField]
  private RectTransform SearchResultList;
  [SerializeField]
  private TeamSearchListEntry TeamSearchListEntryTemplate;
  [SerializeField]
  private GameObject CreateNewTeamButton;
  [SerializeField]
  private CurrencyLozenge NewTeamCost;
  private List<TeamSearchListEntry> TeamList;
  /// <summary>
  /// Read by Update to disable the search button and show the overlay, and by UI_Search to ignore
  /// taps while a search is running.
  /// </summary>
  private bool Searching;
  private long Offset;

  private void Awake()
  {
    this.UpdateSearchButtonText(string.Empty);
    // The text is written back only when surrogate pairs were removed; that write fires
    // onValueChanged again with cleaned text, where nothing more is removed, so the handler does
    // not loop.
    this.SearchBox.onValueChanged.AddListener((UnityAction<string>) (searchBoxText =>
    {
      if (StringExtensions.RemoveSurrogatePairs(ref searchBoxText))
        this.SearchBox.text = searchBoxText;
      this.UpdateSearchButtonText(searchBoxText);
    }));
    // The template stays hidden so that only entries made from it appear in the result list.
    this.TeamSearchListEntryTemplate.gameObject.SetActive(false);
    this.SearchingOverlay.SetActive(false);
  }

  private void UpdateSearchButtonText(string searchBoxText)
  {
    // An empty box labels the button as a refresh, matching the empty-query FindTeam that Focused
    // starts. Any text labels it as a search.
    if (string.IsNullOrEmpty(searchBoxText))
      this.SearchButton.SetText(Language.Get("TEXT_TEAMS_REFRESH"));
    else
      this.SearchButton.SetText(Language.Get("TEXT_TEAMS_FIND_TEAMS"));
  }

  public override void Focused(bool focused, int tabIndex)
  {
    base.Focused(focused, tabIndex);
    if (focused)
    {
      // A player who already belongs to a team is not offered team creation.
      this.CreateNewTeamButton.SetActive(!TeamManager.IsTeamMember);
      // The automatic empty-query search runs only when there are no results and the box is empty,
      // so gaining focus again never replaces a typed query or an existing list.
      if (this.TeamList == null || this.TeamList.Count == 0)
      {
        if (string.IsNullOrEmpty(this.SearchBox.text))
          CoroutineHelper.StartCoroutine(this.FindTeam(string.Empty));
      }
      this.StartCoroutine(TeamManager.GetMyTeamAndGlobalConfig(new TeamManager.TeamResult()));
    }
  }

  private void Update()
  {
    this.SearchButton.interactable = !this.Searching;
    this.SearchingOverlay.SetActive(this.Searching);
    // The lozenge is redrawn only when the cost differs from the value it shows, so it is not
    // reset every frame.
    if (this.NewTeamCost.CurrentlyDisplayedValue == TeamManager.TeamCreationCost)
      return;
    this.NewTeamCost.DisplayCurrency(TeamManager.TeamCreationCost, Currency.eType.Gold, true);
  }

  public void UI_Search()
  {
    if (this.Searching)
      return;
    string text = this.SearchBox.text;
    AnalyticsManager.OnTeamSearch(text);
    CoroutineHelper.StartCoroutine(this.FindTeam(text));
  }

  private void ShowJoinTeamDialog(FoundTeam team)
  {
    // With no screen on top, no dialog is shown and the tap does nothing.
    if ((UnityEngine.Object) ScreenManager.TopScreen == (UnityEngine.Object) null)
      return;
    DialogBox dialog = (DialogBox) null;
    // Buttons are indexed in the order they are added: 0 is No and 1 is Yes. No closes the dialog,
    // and so does the back button through OptionToTriggerOnBackButton. Yes leaves it open so
    // JoinTeamCoroutine can remove it or write an error into it.
    DialogBoxSettings dialogBoxSettings = new DialogBoxSettings() { DisableAutoTranslate = true, Title = Language.Get("TEXT_TEAMS_JOIN_TEAM_DIALOG_HEADER"), Text = Language.Format("TEXT_TEAMS_JOIN_TEAM_DIALOG_BODY", (object) team.Name), OptionToTriggerOnBackButton = 0, PrefabName = "DialogBox_Blank_Untranslated", UntranslatedAnalyticsText = "TEXT_TEAMS_JOIN_TEAM_DIALOG_BODY", DestroyOnAction = new bool[2]
      {
        true,
        false
      } };
    dialogBoxSettings.AddButton(Language.Get("TEXT_NO"), (UnityAction) (() => AudioManager.PlaySfx((Enum) SFX.UI.Back)), true);
    dialogBoxSettings.AddButton(Language.Get("TEXT_YES"), (UnityAction) (() =>
    {
      // `dialog` is assigned at the ShowDialogBox call below, before any button can be pressed.
      // Disabling the buttons stops a second join request while this one is pending.
      foreach (Button activeButton in dialog.ActiveButtons)
        activeButton.interactable = false;
      // The first attempt uses an empty password. A locked team answers with PasswordRequired,
      // which leads to the password prompt.
      this.StartCoroutine(this.JoinTeamCoroutine(team.Id, dialog, string.Empty));
    }), true);
    dialog = UIScreen.ShowDialogBox((IDialogBoxSettings) dialogBoxSettings, -1);
  }

  private IEnumerator JoinTeamCoroutine(string teamId, DialogBox dialog, string password)
  {
    TeamManager.TeamResult result = new TeamManager.TeamResult();
    yield return this.StartCoroutine(TeamManager.JoinTeam(result, teamId, password));
    if (result.Success)
    {
      Team team = result.Team;
      AnalyticsManager.OnTeamJoin(team);
      ScreenManager.RemoveScreen((UIScreen) dialog, true);
      // After a successful join, the panels are rebuilt for the new membership and tab 2 is
      // selected.
      this.ParentTabbedLayoutGroup.RefreshPanels(null);
      this.ParentTabbedLayoutGroup.NewTabSelected(2);
    }
    else
    {
      Debug.LogWarning(Topic.Teams, "Couldn't join team with ID {0}: {1}", StringExtensions.Quote(teamId, false, false), result.Error);
      // TeamIsFull and PasswordRequired close this dialog and open their own. PasswordIncorrect
      // keeps the password dialog open with its buttons enabled again and the error shown, so the
      // player can retype. Any other error falls through to close the dialog and show the generic
      // server error.
      switch (result.Error)
      {
        case TeamResultError.TeamIsFull:
          ScreenManager.RemoveScreen((UIScreen) dialog, true);
          this.ShowTeamIsFullDialog();
          yield break;
        case TeamResultError.PasswordRequired:
          ScreenManager.RemoveScreen((UIScreen) dialog, true);
          this.ShowPasswordRequiredDialog(teamId);
          yield break;
        case TeamResultError.PasswordIncorrect:
          foreach (Button activeButton in dialog.ActiveButtons)
            activeButton.interactable = true;
          dialog.ErrorMessage.text = Language.Get(result.ErrorLoctag);
          yield break;
      }
      ScreenManager.RemoveScreen((UIScreen) dialog, true);
      GenericDialogBoxes.ShowGenericServerError(null);
    }
  }

  private void ShowTeamIsFullDialog()
  {
    if ((UnityEngine.Object) ScreenManager.TopScreen == (UnityEngine.Object) null)
      return;
    DialogBoxSettings dialogBoxSettings = new DialogBoxSettings() { DisableAutoTranslate = true, Title = Language.Get("TEXT_TEAMS_TEAM_IS_FULL_DIALOG_HEADER"), Text = Language.Format("TEXT_TEAMS_TEAM_IS_FULL_DIALOG_BODY"), OptionToTriggerOnBackButton = 0, PrefabName = "DialogBox_Blank_Untranslated", UntranslatedAnalyticsText = "TEXT_TEAMS_TEAM_IS_FULL_DIALOG_BODY", DestroyOnAction = new bool[1]
      {
        true
      } };
    dialogBoxSettings.AddButton(Language.Get("TEXT_OK"));
    UIScreen.ShowDialogBox((IDialogBoxSettings) dialogBoxSettings, -1);
  }

  private void ShowPasswordRequiredDialog(string teamId)
  {
    if ((UnityEngine.Object) ScreenManager.TopScreen == (UnityEngine.Object) null)
      return;
    DialogBox dialog = (DialogBox) null;
    DialogBoxSettings dialogBoxSettings = new DialogBoxSettings() { DisableAutoTranslate = true, Title = Language.Get("TEXT_TEAMS_PASSWORD_REQUIRED_DIALOG_HEADER"), Text = Language.Format("TEXT_TEAMS_PASSWORD_REQUIRED_DIALOG_BODY"), OptionToTriggerOnBackButton = 0, PrefabName = "DialogBox_Input", UntranslatedAnalyticsText = "TEXT_TEAMS_PASSWORD_REQUIRED_DIALOG_BODY", DestroyOnAction = new bool[2]
      {
        true,
        false
      } };
    dialogBoxSettings.AddButton(Language.Get("TEXT_CANCEL"), (UnityAction) (() => AudioManager.PlaySfx((Enum) SFX.UI.Back)), true);
    dialogBoxSettings.AddButton(Language.Get("TEXT_TEAMS_JOIN_BUTTON"), (UnityAction) (() =>
    {
      AudioManager.PlaySfx((Enum) SFX.UI.Select);
      // An empty password is ignored. Because the Join button does not destroy the dialog, the
      // prompt stays open with its buttons still usable.
      if (dialog.InputField.text.Length <= 0)
        return;
      foreach (Button activeButton in dialog.ActiveButtons)
        activeButton.interactable = false;
      this.StartCoroutine(this.JoinTeamCoroutine(teamId, dialog, dialog.InputField.text));
    }), true);
    dialog = UIScreen.ShowDialogBox((IDialogBoxSettings) dialogBoxSettings, -1);
    // The input starts cleared and the device keyboard is raised at once.
    dialog.SetInputText(string.Empty);
    dialog.ActivateInputOnDevice();
  }

  public void UI_ShowCreateNewTeamDialog()
  {
    AnalyticsManager.OnTeamCreateStart();
    this.ShowCreateNewTeamDialog(string.Empty);
  }

  private void ShowCreateNewTeamDialog(string initialText)
  {
    if ((UnityEngine.Object) ScreenManager.TopScreen == (UnityEngine.Object) null)
      return;
    // The balance is checked locally before the dialog opens. The server can still reject the
    // purchase with InsufficientFunds or PriceIncorrect, which CreateNewTeamCoroutine handles.
    if (ProfileManager.Balance(true) < TeamManager.TeamCreationCost)
    {
      GenericDialogBoxes.ShowGenericNotEnoughGoldDialog((GenericStatus) null);
    }
    else
    {
      DialogBox dialog = (DialogBox) null;
      DialogBoxSettings dialogBoxSettings = new DialogBoxSettings() { DisableAutoTranslate = true, Title = Language.Get("TEXT_TEAMS_CREATE_TEAM_DIALOG_HEADER"), Text = Language.Get("TEXT_TEAMS_CREATE_TEAM_DIALOG_BODY"), OptionToTriggerOnBackButton = 0, PrefabName = "DialogBox_Input", UntranslatedAnalyticsText = "TEXT_TEAMS_CREATE_TEAM_DIALOG_BODY", DestroyOnAction = new bool[2]
      {
        true,
        false
      } };
      dialogBoxSettings.AddButton(Language.Get("TEXT_CANCEL"), (UnityAction) (() => AudioManager.PlaySfx((Enum) SFX.UI.Back)), true);
      dialogBoxSettings.AddButton(Language.Get("TEXT_TEAMS_CREATE"), (UnityAction) (() =>
      {
        AudioManager.PlaySfx((Enum) SFX.UI.Select);
        foreach (Button activeButton in dialog.ActiveButtons)
          activeButton.interactable = false;
        dialog.ErrorMessage.text = string.Empty;
        this.StartCoroutine(this.CreateNewTeamCoroutine(dialog));
      }), true);
      // Only the second entry, the Create button, shows a gold cost. The first entry is a default
      // for Cancel.
      dialogBoxSettings.ButtonCost = new ButtonCostAndType[2]
      {
        new ButtonCostAndType(),
        new ButtonCostAndType() { Type = Currency.eType.Gold, Cost = TeamManager.TeamCreationCost }
      };
      dialog = UIScreen.ShowDialogBox((IDialogBoxSettings) dialogBoxSettings, -1);
      // Allows only ASCII letters, digits and underscore. Because of `*`, an empty name also
      // matches, so clearing the box is accepted.
      Regex regex = new Regex("^[a-zA-Z0-9_]*$");
      string lastGoodText = initialText;
      dialog.SetInputCharacterLimit(35);
      dialog.SetInputText(initialText);
      dialog.ActivateInputOnDevice();
      // With restriction on, an edit that breaks the pattern is undone. For example, if
      // lastGoodText is "Kings" and typing "!" gives "Kings!" with the caret at 6, the text goes
      // back to "Kings" and the caret to 5. With restriction off, only surrogate pairs are
      // stripped.
      dialog.SetInputOnChangeEvent((UnityAction<string>) (nameBoxText =>
      {
        if (TeamManager.RestrictInternationalTeamNames)
        {
          Match match = regex.Match(nameBoxText);
          if (match.Success)
          {
            lastGoodText = nameBoxText;
          }
          else
          {
            int num = dialog.InputCaretPosition;
            dialog.SetInputText(lastGoodText);
            dialog.InputCaretPosition = Math.Max(num - 1, 0);
          }
        }
        else
        {
          if (!StringExtensions.RemoveSurrogatePairs(ref nameBoxText))
            return;
          dialog.SetInputText(nameBoxText);
        }
      }));
    }
  }

  private IEnumerator CreateNewTeamCoroutine(DialogBox dialog)
  {
    TeamManager.TeamCreateResult result = new TeamManager.TeamCreateResult();
    // The name is read before the request so it can be offered again in the reopened dialog after
    // a name error.
    string teamName = dialog.InputField.text;
    yield return this.StartCoroutine(TeamManager.CreateTeam(result, teamName, TeamManager.TeamCreationCost));
    if (result.Success)
    {
      AnalyticsManager.OnTeamCreateComplete(result.Team);
      PlayerProfile profile = ProfileManager.PlayerProfile;
      LastInAppPurchaseData lastIap = profile.LastIAPData;
      // A recorded in-app purchase is reported together with the team creation and then cleared
      // and saved, so it is reported once. An empty price is sent as "unknown".
      if (lastIap != null)
      {
        string price = !string.IsNullOrEmpty(lastIap.Price) ? lastIap.Price : "unknown";
        AnalyticsManager.OnTeamCreateAfterIAP(price, lastIap.CurrencyReceived);
        profile.LastIAPData = null;
        profile.Save();
      }
      this.ParentTabbedLayoutGroup.RefreshPanels(null);
      this.ParentTabbedLayoutGroup.NewTabSelected(2);
      // After creating the team, the panel refreshes and selects tab 2 just as a join does, then
      // closes the dialog if it still exists.
      if ((UnityEngine.Object) dialog != (UnityEngine.Object) null)
        ScreenManager.RemoveScreen((UIScreen) dialog, true);
    }
    else
    {
      switch (result.Error)
      {
        // The client adopts the server's price whatever the player answers, and retries only if
        // the player accepts. For example, if the shown cost is 100 and the server returns 120,
        // TeamCreationCost becomes 120 and the retry sends 120.
        case TeamResultError.PriceIncorrect:
        {
          ScreenManager.RemoveScreen((UIScreen) dialog, true);
          GenericStatus status = new GenericStatus();
          yield return this.StartCoroutine(NewPriceFromServerDialog.ShowCoroutine(status, this.gameObject, TeamManager.TeamCreationCost, result.NewPrice, true));
          TeamManager.TeamCreationCost = result.NewPrice;
          if ((eGenericStatus) (WrappedValue<eGenericStatus>) status == eGenericStatus.Success)
            yield return this.StartCoroutine(this.CreateNewTeamCoroutine(dialog));
          yield break;
        }
        case TeamResultError.InsufficientFunds:
          ScreenManager.RemoveScreen((UIScreen) dialog, true);
          GenericDialogBoxes.ShowGenericNotEnoughGoldDialog(null);
          yield break;
        // Each of these name errors shows the same dialog, then reopens creation. The typed name
        // is kept for DuplicateName, TooLong and InvalidCharacters; ProfaneName and EmptyName
        // start blank.
        case TeamResultError.DuplicateName:
        case TeamResultError.ProfaneName:
        case TeamResultError.EmptyName:
        case TeamResultError.InvalidCharacters:
        case TeamResultError.TooLong:
        {
          ScreenManager.RemoveScreen((UIScreen) dialog, true);
          GenericStatus status = new GenericStatus();
          yield return this.StartCoroutine(TeamDialog.ShowDuplicateNameCoroutine(status));
          if ((eGenericStatus) (WrappedValue<eGenericStatus>) status == eGenericStatus.Success)
          {
            bool okToShowOldText = result.Error == TeamResultError.DuplicateName || result.Error == TeamResultError.TooLong || result.Error == TeamResultError.InvalidCharacters;
            this.ShowCreateNewTeamDialog(!okToShowOldText ? string.Empty : teamName);
          }
          yield break;
        }
        // A name that is too short gets its own OK/Cancel prompt, and confirming reopens creation
        // with the same name.
        case TeamResultError.TooShort:
        {
          ScreenManager.RemoveScreen((UIScreen) dialog, true);
          GenericStatus status = new GenericStatus();
          yield return this.StartCoroutine(TeamDialog.ShowOkCancelCoroutine(status, "TEXT_TEAMS_NAME_TOO_SHORT_TITLE", "TEXT_TEAMS_NAME_TOO_SHORT_BODY", true));
          if ((eGenericStatus) (WrappedValue<eGenericStatus>) status == eGenericStatus.Success)
            this.ShowCreateNewTeamDialog(teamName);
          yield break;
        }
      }
      // Other errors keep the create dialog open: its buttons are enabled again and the localized
      // error is shown inside it so the player can retry.
      Debug.LogError(Topic.Teams, "Couldn't create new team: {0}", result);
      foreach (Button activeButton in dialog.ActiveButtons)
        activeButton.interactable = true;
      dialog.ErrorMessage.text = Language.Get(result.ErrorLoctag);
    }
  }
}
