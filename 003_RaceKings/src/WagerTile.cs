/*
 * One wager button on the wager screen. Initialise takes the amount and the player's car classes.
 * It picks the free bet that expires soonest for that amount, if there is one, and fills in the
 * stake, winnings, crew point and image displays. It then uses the bet level from BetRestrictions
 * to set class borders, class markers, rank icon and padlock, and decides whether the tile is
 * locked by rank or by car class. Update re-runs Initialise when the free bet timer finishes and
 * disables the tile once the current event is over. A click runs the stored callback on an
 * unlocked tile, or shows an ineligibility dialog on a locked one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WagerTile : MonoBehaviour
{
  [SerializeField] private UnityEngine.UI.Text StakeText;
  [SerializeField] private CurrencyLozenge StakeCost;
  [SerializeField] private UnityEngine.UI.Text WinningsText;
  [SerializeField] private UnityEngine.UI.Text RaceBonusText;
  [SerializeField] private UnityEngine.UI.Text CrewPointText;
  [SerializeField] private UnityEngine.UI.Button TileButton;
  [SerializeField] private TimerDisplay FreeBetExpiryTimer;
  [SerializeField] private UnityEngine.UI.Image CashImage;
  [SerializeField] private UnityEngine.UI.Image Border1;
  [SerializeField] private UnityEngine.UI.Image Border2;
  [SerializeField] private GameObject LockedParent;
  [SerializeField] private GameObject LockedC;
  [SerializeField] private GameObject LockedB;
  [SerializeField] private GameObject LockedA;
  [SerializeField] private GameObject LockedS;
  [SerializeField] private UnityEngine.UI.Image Padlock;
  [SerializeField] private UnityEngine.UI.Image PadlockIcon;
  [SerializeField] private Sprite[] PadlockClassIcons;
  [SerializeField] private Sprite[] Padlock2ClassIcons;
  [SerializeField] private float PadlockRankIconScale = 0.6f;
  [SerializeField] private float PadlockClassIconScale = 0.6f;
  [SerializeField] private UnityEngine.UI.Image RankIcon;
  [SerializeField] private float RankIconScale = 0.6f;
  [SerializeField] private List<WagerToImage> WagersToImages;
  [SerializeField] private List<ParticleSystem> ParticleSystems;

  public int Wager { get; private set; }
  public int BetIndex { get; private set; }
  public bool NewBetLevel { get; private set; }
  public bool interactable { get { return TileButton.interactable; } }

  public delegate void OnWagerTileClickedDelegate(int wager, FreeBetData freeBetData);

  [System.Serializable]
  private class WagerToImage
  {
    /// <summary>
    /// Maps a wager amount to its cash sprite. If no entry matches, Initialise logs an error and
    /// leaves the sprite unchanged.
    /// </summary>
    [SerializeField] public int Wager;
    [SerializeField] public Sprite Image;
  }

  private string ActiveCarClass;
  private string BaseCarClass;
  private string PackedCarClass;
  private int PackFitted;
  private FreeBetData FreeBetData;
  private OnWagerTileClickedDelegate OnClick;
  private bool RankEligible;
  /// <summary>
  /// Built in Initialise from either the rank reason or the class reason, and shown by
  /// UI_WagerSelected when a locked tile is clicked.
  /// </summary>
  private string LocalisedIneligibilityPopupText = string.Empty;

  public void Initialise(int wager, OnWagerTileClickedDelegate buttonCallback, string activeCarClass, string baseCarClass, string packedCarClass, int packFitted)
  {
    // Cleared first, so re-running Initialise after a free bet expires does not keep the old one.
    FreeBetData = null;

    Wager = wager;
    ActiveCarClass = activeCarClass;
    BaseCarClass = baseCarClass;
    PackedCarClass = packedCarClass;
    PackFitted = packFitted;

    List<FreeBetData> availableFreeBets = FreeBetManager.GetAvailableFreeBets(wager);

    var freeBetsForWagerTile = availableFreeBets.FindAll(item => item.Bet == wager);

    if (freeBetsForWagerTile.Count > 0)
    {
      // Sorting by ExpiryDate ascending means the free bet that expires soonest is used.
      freeBetsForWagerTile.Sort((FreeBetData x, FreeBetData y) => { return x.ExpiryDate.CompareTo(y.ExpiryDate); });
      FreeBetData = freeBetsForWagerTile[0];
    }

    var teamPoints = TeamManager.GetTeamPointsByWager(wager);
    var teamPointBonus = TeamManager.GetProPackTeamPointBonusByClass(wager, BaseCarClass, PackFitted);
    // The crew point line shows only when base points plus the pack bonus come to more than zero.
    if (teamPoints + teamPointBonus > 0)
    {
      CrewPointText.enabled = true;
      CrewPointText.text = Language.Format("TEXT_WAGER_SCREEN_TEAM_POINTS", Currency.Crew(teamPoints + teamPointBonus));
    }
    else
    {
      CrewPointText.enabled = false;
    }

    string cashLozengeLocText = Language.Get("TEXT_WAGER_SCREEN_WIN_AMOUNT");

    // Winnings are shown as twice the wager either way; for example, 500 shows 1000 through
    // Currency.ScaleSoft. A paid bet shows its cash cost. A free bet shows its quantity and starts
    // the expiry countdown.
    if (FreeBetData == null)
    {
      StakeText.text = Language.Get("TEXT_WAGER_SCREEN_PLACE_BET");
      StakeCost.DisplayCurrency(Wager, Currency.eType.Cash, true);
      WinningsText.text = string.Format(cashLozengeLocText, Currency.ScaleSoft(Wager * 2, true));
      OnClick = buttonCallback;
    }
    else
    {
      StakeText.text = Language.Format("TEXT_WAGER_SCREEN_FREE_BET", FreeBetData.Quantity);
      WinningsText.text = string.Format(cashLozengeLocText, Currency.ScaleSoft(Wager * 2, true));
      FreeBetExpiryTimer.SetEnd(FreeBetData.ExpiryDate);
      OnClick = buttonCallback;
    }

    var wagerToImage = WagersToImages.Find(x => x.Wager == wager);

    if (wagerToImage != null)
    {
      CashImage.sprite = wagerToImage.Image;
    }
    else
    {
      Debug.LogError(Topic.Scene, "Can't find an image for wager of " + wager);
    }

    var currentEvent = RaceEventManager.CurrentRaceEvent;

    // True when the current event has any class restriction, or any car model restriction.
    var classRestrictions = currentEvent.Restrictions.FindAll(x => x.Type == RaceEvent.Restriction.eType.Class).Count > 0;
    var carRestrictions = currentEvent.Restrictions.FindAll(x => x.Type == RaceEvent.Restriction.eType.CarModel).Count > 0;

    // -1 means the amount is not a known bet level. Only the error below runs, and the borders,
    // locks and padlock stay as they were.
    BetIndex = BetRestrictions.Instance.GetBetIndex(Wager);

    if (BetIndex != -1)
    {
      var c = false;
      var b = false;
      var a = false;
      var s = false;

      List<string> carClasses = new List<string>();

      var betLevel = BetRestrictions.Instance.Bets[BetIndex];

      for (var i = 0; i < betLevel.Classes.Length; ++i)
      {
        var carClass = betLevel.Classes[i];

        // Under a restriction, only classes equal to the car's base class or packed class count.
        // If neither matches, no class marker shows and Border2 is hidden.
        if ((classRestrictions || carRestrictions) && carClass.ToString() != baseCarClass && carClass.ToString() != packedCarClass)
          continue;

        switch (carClass)
        {
          case CarPerformanceParams.CarClass.C:
            c = true;
            break;
          case CarPerformanceParams.CarClass.B:
            b = true;
            break;
          case CarPerformanceParams.CarClass.A:
            a = true;
            break;
          case CarPerformanceParams.CarClass.S:
            s = true;
            break;
        }

        // The first counted class colours Border1; each later class recolours Border2, so the last
        // one wins.
        if (carClasses.Count == 0)
        {
          Border1.color = Colours.GetClassColour(carClass);
        }
        else
        {
          Border2.color = Colours.GetClassColour(carClass);
        }

        carClasses.Add(carClass.ToString());
      }

      LockedC.SetActive(c);
      LockedB.SetActive(b);
      LockedA.SetActive(a);
      LockedS.SetActive(s);

      Border2.gameObject.SetActive(carClasses.Count >= 2);

      var carClassesString = string.Empty;

      // Joins the names with commas, for example "B, A".
      for (var i = 0; i < carClasses.Count; ++i)
      {
        carClassesString += carClasses[i];

        if (i < carClasses.Count - 1)
          carClassesString += ", ";
      }

      // Rank must be strictly above the index. Bet index 2 needs rank 3 or higher, and the message
      // names rank text key number 3.
      RankEligible = ProfileManager.PlayerProfile.Rank.Rank > BetIndex;

      if (!RankEligible)
      {
        LocalisedIneligibilityPopupText = Language.Format("TEXT_WAGER_SCREEN_INELIGIBLE_RANK", Language.Get("TEXT_RANK_NAME_" + (BetIndex + 1)));
      }
      else
      {
        // Uses the singular key for fewer than two classes and the plural key otherwise.
        LocalisedIneligibilityPopupText = Language.Format(carClasses.Count < 2 ? "TEXT_HUB_SCREEN_DIALOG_INELIGIBLE_REASON_CLASS" : "TEXT_HUB_SCREEN_DIALOG_INELIGIBLE_REASON_CLASSES", carClassesString);
      }

      // Update rank icon and size
      var rankSpr = RankAssets.Instance.RankIcons[BetIndex];

      RankIcon.sprite = rankSpr;
      RankIcon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rankSpr.texture.width * RankIconScale);
      RankIcon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rankSpr.texture.height * RankIconScale);

      // The tile is unlocked only if the active car's class is allowed and the rank is high
      // enough.
      var classAllowed = betLevel.ClassAllowed(ActiveCarClass) && RankEligible;

      LockedParent.SetActive(!classAllowed);

      // A rank lock shows the rank icon. A class lock shows the first class's icon, taken from the
      // two-class set when the level lists more than one class. The class enum value is the array
      // index.
      if (!RankEligible)
      {
        var spr = RankAssets.Instance.RankIcons[BetIndex];

        PadlockIcon.sprite = spr;
        PadlockIcon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, spr.texture.width * PadlockRankIconScale);
        PadlockIcon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, spr.texture.height * PadlockRankIconScale);
      }
      else
      {
        if (!betLevel.ClassAllowed(ActiveCarClass))
        {
          var spr = betLevel.Classes.Length > 1
            ? Padlock2ClassIcons[(int)betLevel.Classes[0]]
            : PadlockClassIcons[(int)betLevel.Classes[0]];

          PadlockIcon.sprite = spr;
          PadlockIcon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, spr.texture.width * PadlockClassIconScale);
          PadlockIcon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, spr.texture.height * PadlockClassIconScale);
        }
      }

      // A newly reachable level above the highest one seen keeps the overlay up with the padlock
      // icon hidden, and sets NewBetLevel.
      if (classAllowed && BetIndex > ProfileManager.PlayerProfile.HighestWagerScreenBetLevelSeen)
      {
        LockedParent.SetActive(true);
        PadlockIcon.enabled = false;
        NewBetLevel = true;
      }
    }
    else
    {
      Debug.LogError(Topic.Scene, "{0} isn't a known bet amount!", Wager);
    }
  }

  public bool ClickOnKey(KeyCode key)
  {
    return TileButton.ClickOnKey(key);
  }

  private void Update()
  {
    // Re-runs Initialise with the stored arguments, so the free bet is looked up again, or the
    // tile falls back to a paid bet.
    if (FreeBetExpiryTimer.Finished)
    {
      Initialise(Wager, OnClick, ActiveCarClass, BaseCarClass, PackedCarClass, PackFitted);
    }

    var currentEvent = RaceEventManager.CurrentRaceEvent;

    // Runs every frame while the event is over, overriding whatever Initialise set.
    if (currentEvent != null && !currentEvent.IsActive())
    {
      StakeText.text = Language.Get("TEXT_HUB_SCREEN_MENU_EVENT_FINISHED");
      StakeCost.DisplayCurrency(0, Currency.eType.Cash, true);
      TileButton.interactable = false;
    }
  }

  public void UI_WagerSelected()
  {
    AudioManager.PlaySfx(SFX.UI.Click);

    // Set before the eligibility check, so it is set even when the method returns early.
    WagerScreen.ResetOnFocus = true;

    // Player not eligible for the event anymore because it ended or the timer expired.
    if (!RaceEventManager.IsEligibleForEvent())
      return;

    DialogBoxSettings settings;

    // The overlay's active state is the lock test, so a newly reached level whose overlay is still
    // up opens the dialog too. An unlocked tile plays its particles and passes FreeBetData, which
    // is null for a paid bet.
    if (!LockedParent.activeSelf)
    {
      foreach (ParticleSystem particle in ParticleSystems)
      {
        particle.Play();
      }

      OnClick.Invoke(Wager, FreeBetData);
    }
    else
    {
      settings = new DialogBoxSettings
      {
        DisableAutoTranslate = true,
        Title = Language.Get("TEXT_WAGER_SCREEN_DIALOG_INELIGIBLE_TITLE"),
        OptionToTriggerOnBackButton = 0,
        PrefabName = "DialogBox_Blank",
        UntranslatedAnalyticsText = "TEXT_WAGER_SCREEN_DIALOG_INELIGIBLE_TITLE",
        DestroyOnAction = new[] { true, true },
      };

      settings.Text = LocalisedIneligibilityPopupText;

		// Reduces to "flag set or rank eligible". For example, with the flag unset and rank too
		// low, only a single OK button is added.
		if (ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.RankScreenExplained) || (!ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.RankScreenExplained) && RankEligible))
		{
			settings.AddButton("TEXT_OK", () => { AudioManager.PlaySfx(SFX.UI.Select); }, true);
			settings.AddButton(!RankEligible ? "TEXT_RANK_SCREEN" : "TEXT_HUB_SCREEN_MENU_CARS", () => { 
				AudioManager.PlaySfx(SFX.UI.Select); 
				// A class lock goes to the cars screen and closes the wager screen. A rank lock
				// closes the dialog and opens the rank screen.
				if (RankEligible)
				{
					ScreenManager.NewScreen<MyCarsScreen>(false, true, null, false);
					ScreenManager.RemoveScreen<WagerScreen>(true);
				}
				else
				{
					ScreenManager.RemoveScreen<DialogBox>();
				  ScreenManager.NewScreen<RankScreen>(false, true, null, false);
				}
			}, true);
		}
		else
		{
			settings.AddUntranslatedButton(Language.Get("TEXT_OK"), () => { AudioManager.PlaySfx(SFX.UI.Select); });
		}
		UIScreen.ShowDialogBox(settings);
    }
  }

  public void PlayUnlockAnim()
  {
    AudioManager.PlaySfx(SFX.UI.ScreenTransition);
    CanvasGroup canvasGroup = LockedParent.GetComponent<CanvasGroup>();

    new CoroutineLoop(
      duration: 0.5f,
      loop: delegate (float t)
      {
        // The tile can be destroyed during the half second, and Unity's == treats a destroyed
        // object as null.
        if (this == null)
          return;
        // Scale is 1 at t=0, about 1.10 at t=0.25, back to 1 at t=0.5 and 0 at t=1, so the padlock
        // swells slightly and then shrinks away.
        float padlockScale = (Mathf.Sin(t * Mathf.PI) * 0.5f) + (1.0f - t);
        Padlock.transform.localScale = new Vector3(padlockScale,
                                                   padlockScale,
                                                   1.0f);
        canvasGroup.alpha = 1.0f - t;
        // The overlay is turned off only when t equals exactly 1.0.
        if (t == 1.0f)
        {
          LockedParent.SetActive(false);
        }
      }).Start();
  }
}
