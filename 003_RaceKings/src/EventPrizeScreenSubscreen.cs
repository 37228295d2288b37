/*
 * Builds and shows one page of an event prize screen. Initialise takes the list of prizes and a
 * zero-based index. It sets an "n/m" counter and picks a localised title from the prize's award
 * type and goal. It turns each band prize into a display entry and clones list rows for those
 * entries through ShowPrizeList. It then yields every frame until UI_Continue sets the shared
 * flag. The static DataToSync and CashAwarded fields collect, across calls, which profile data the
 * shown prizes touch and whether cash appeared.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class EventPrizeScreenSubscreen : MonoBehaviour
{
    /// <summary>
    /// Profile flags ORed in for each prize kind shown; this class never clears them, so they
    /// accumulate over every page until something else resets the field.
    /// </summary>
    public static eProfileData DataToSync = eProfileData.None;
    /// <summary>
    /// Only ever set to true here, on the first Cash prize listed; nothing in this class sets it
    /// back to false.
    /// </summary>
    public static bool CashAwarded = false;

    public Text PrizeTitle = null;
    public GameObject PrizeList = null;
    /// <summary>
    /// Stays hidden except for the moment ShowPrizeList clones it, so the clones start active while
    /// the template itself never shows as a row.
    /// </summary>
    public EventPrizeScreenListItem PrizeListEntryTemplate = null;
    public GameObject PrizeNumberGroup = null;
    public Text PrizeNumberText = null;

    [KeyboardShortcut(KeyCode.Return)]
    public Button ContinueButton = null;

    /// <summary>
    /// Key prizes are the only entries that carry a sprite; every other entry has a null image and
    /// ShowPrizeList hides its image object.
    /// </summary>
    [SerializeField] private Sprite BronzeKeySprite = null;
    [SerializeField] private Sprite SilverKeySprite = null;
    [SerializeField] private Sprite GoldKeySprite = null;

    /// <summary>
    /// Set by UI_Continue and polled once per frame by Initialise, which clears it on exit so each
    /// press releases only one page.
    /// </summary>
    private bool ContinueButtonPressed = false;

    void Start()
    {
        // Hidden at start, so the template is inactive when ShowPrizeList's destroy pass looks
        // only for active rows.
        PrizeListEntryTemplate.gameObject.SetActive(false);
    }

    /// <summary>
    /// Coroutine: it does not complete until UI_Continue has been called, so callers yielding on it
    /// step through prizes one press at a time; prizeIndex must be a valid index into prizes.
    /// </summary>
    public IEnumerator Initialise(List<EventPrize> prizes, int prizeIndex)
    {
        ContinueButton.interactable = true;

        // The counter is one-based for display, e.g. prizeIndex 1 of 3 prizes shows "2/3"; a
        // single prize hides the whole counter group instead.
        if (prizes.Count > 1)
        {
            PrizeNumberText.text = string.Format("{0}/{1}", prizeIndex + 1, prizes.Count);
        }
        else
        {
            PrizeNumberGroup.SetActive(false);
        }

        var prizeList = new List<EventPrizeScreen.PrizeListEntry>();

        var prize = prizes[prizeIndex];

        // Localised event name, passed as an argument to most of the title formats below.
        var displayedEventName = Language.Get(prize.LocalisedTextTag);

        // AwardType is matched by exact string; anything other than "Team", "TopDown" or
        // "EventGoal" logs an error and leaves PrizeTitle as it was.
        if (prize.AwardType == "Team")
        {
            // Using TryParse as TeamTournamentPrizeBandConfig.GoalTarget is a string.
            if (int.TryParse(prize.PrizeBand.GoalTarget, out int prizeBandGoalTarget) && prizeBandGoalTarget == 1)
            {
                // A goal target that parses to exactly 1 gets the "first" title with the
                // tournament index, e.g. "1"; "10" or any non-numeric text uses the top-down title
                // with the raw target string.
                PrizeTitle.text = Language.Format("TEXT_TEAM_PRIZE_SCREEN_FIRST", prize.TournamentIndex).ToUpper();
            }
            else
            {
                // TopDown here is literal in the job string, not an indicator for
                // alternative behaviour.
                PrizeTitle.text = Language.Format("TEXT_TEAM_PRIZE_SCREEN_TOP_DOWN", prize.PrizeBand.GoalTarget, prize.TournamentIndex).ToUpper();
            }
        }
        else if (prize.AwardType == "TopDown")
        {
            // Same split as the team case, but with the event name in place of the tournament
            // index, e.g. "1" gives the first-place title and "5" gives the top-down title showing
            // 5.
            if (int.TryParse(prize.PrizeBand.GoalTarget, out int prizeBandGoalTarget) && prizeBandGoalTarget == 1)
            {
                PrizeTitle.text = Language.Format("TEXT_EVENT_PRIZE_SCREEN_FIRST", displayedEventName).ToUpper();
            }
            else
            {
                PrizeTitle.text = Language.Format("TEXT_EVENT_PRIZE_SCREEN_TOP_DOWN", prize.PrizeBand.GoalTarget, displayedEventName).ToUpper();
            }

            var playersRankInt = prize.PlayerRank;
        }
        else if (prize.AwardType == "EventGoal")
        {
            // The goal name picks the title template; goal kinds with no case below leave
            // PrizeTitle unchanged.
            EnumUtils.TryParse(prize.PrizeBand.Goal, out eRaceEventGoalType goalType);
            switch (goalType)
            {
                case eRaceEventGoalType.EarnCash:
                    {
                        // int.Parse needs a numeric target here; non-numeric text throws and ends
                        // the coroutine, unlike the TryParse paths that only log.
                        PrizeTitle.text = Language.Format("TEXT_EVENT_PRIZE_SCREEN_CASH_GOAL", Currency.Soft(int.Parse(prize.PrizeBand.GoalTarget)), displayedEventName).ToUpper();
                    }
                    break;
                case eRaceEventGoalType.WinRaces:
                    {
                        int countAsInt = 0;

                        // A parse failure logs and leaves the title unchanged; a count above 1
                        // uses the plural text, so "3" gives WINS_GOAL and "1" or "0" gives
                        // ONE_WIN_GOAL.
                        var success = int.TryParse(prize.PrizeBand.GoalTarget, out countAsInt);
                        if (!success)
                        {
                            Debug.LogError("EventPrizeScreen.ShowNextPrize() WinRaces: Failed to parse {0}", prize.PrizeBand.GoalTarget);
                        }
                        else
                        {
                            if (countAsInt > 1)
                            {
                                PrizeTitle.text = Language.Format("TEXT_EVENT_PRIZE_SCREEN_WINS_GOAL", prize.PrizeBand.GoalTarget, displayedEventName).ToUpper();
                            }
                            else
                            {
                                PrizeTitle.text = Language.Format("TEXT_EVENT_PRIZE_SCREEN_ONE_WIN_GOAL", prize.PrizeBand.GoalTarget, displayedEventName).ToUpper();
                            }
                        }
                    }
                    break;
                case eRaceEventGoalType.TimeUnder:
                    {
                        // GoalTarget holds the target value, shown to three decimals ("12.5"
                        // becomes "12.500"), and GoalTarget2 holds the count; float.Parse and
                        // int.Parse follow the current culture and throw on bad text.
                        var timeUnderTargetValue = float.Parse(prize.PrizeBand.GoalTarget);
                        var timeUnderTargetCount = int.Parse(prize.PrizeBand.GoalTarget2);
                        var trackName = TrackNames.GetLocalisedTrackName(prize.PrizeBand.TrackName);

                        PrizeTitle.text = Language.Format("TEXT_EVENT_PRIZE_SCREEN_TIME_UNDER_GOAL", timeUnderTargetValue.ToString("F3"), EventPrizeScreen.GetCountString(timeUnderTargetCount), trackName, displayedEventName).ToUpper();
                    }
                    break;
                case eRaceEventGoalType.CloseRace:
                    {
                        // Same layout as TimeUnder: value from GoalTarget at three decimals, count
                        // from GoalTarget2, plus the localised track name.
                        var closeRaceTargetValue = float.Parse(prize.PrizeBand.GoalTarget);
                        var closeRaceTargetCount = int.Parse(prize.PrizeBand.GoalTarget2);
                        var trackName = TrackNames.GetLocalisedTrackName(prize.PrizeBand.TrackName);

                        PrizeTitle.text = Language.Format("TEXT_EVENT_PRIZE_SCREEN_CLOSE_RACE_GOAL", closeRaceTargetValue.ToString("F3"), EventPrizeScreen.GetCountString(closeRaceTargetCount), trackName, displayedEventName).ToUpper();
                    }
                    break;
                case eRaceEventGoalType.AchieveLapTime:
                    {
                        // Lap target is parsed and reformatted to three decimals, e.g. "45"
                        // becomes "45.000".
                        PrizeTitle.text = Language.Format("TEXT_EVENT_PRIZE_SCREEN_LAP_TIME_GOAL", float.Parse(prize.PrizeBand.GoalTarget).ToString("F3"), displayedEventName).ToUpper();
                    }
                    break;
                case eRaceEventGoalType.Participation:
                    {
                        PrizeTitle.text = Language.Format("TEXT_EVENT_PRIZE_SCREEN_PARTICIPATION_GOAL", prize.PrizeBand.GoalTarget, displayedEventName).ToUpper();
                    }
                    break;
                case eRaceEventGoalType.UseCarRarity:
                    {
                        // Only Legendary gets its own tag; the raw GoalTarget text, not a
                        // localised rarity name, fills the format in both cases.
                        var rarity = EnumUtils.Parse<Car.Rarity>(prize.PrizeBand.GoalTarget);
                        var prizeTextTag = rarity != Car.Rarity.Legendary ? "TEXT_EVENT_PRIZE_SCREEN_USE_CAR_RARITY_GOAL" : "TEXT_EVENT_PRIZE_SCREEN_USE_LEGENDARY_CAR_RARITY_GOAL";

                        PrizeTitle.text = Language.Format(prizeTextTag, prize.PrizeBand.GoalTarget, displayedEventName).ToUpper();
                    }
                    break;
                case eRaceEventGoalType.GetPerfectCorners:
                    {
                        // A count of zero or below means every corner, e.g. "0" gives the ALL
                        // text, "1" the singular text and "5" the plural text with 5.
                        var count = int.Parse(prize.PrizeBand.GoalTarget);
                        if (count <= 0)
                        {
                            PrizeTitle.text = Language.Format("TEXT_EVENT_PRIZE_SCREEN_ALL_PERFECT_CORNERS_GOAL", displayedEventName).ToUpper();
                        }
                        else
                        {
                            if (count > 1)
                            {
                                PrizeTitle.text = Language.Format("TEXT_EVENT_PRIZE_SCREEN_PERFECT_CORNERS_GOAL", count, displayedEventName).ToUpper();
                            }
                            else
                            {
                                PrizeTitle.text = Language.Format("TEXT_EVENT_PRIZE_SCREEN_ONE_PERFECT_CORNER_GOAL", count, displayedEventName).ToUpper();
                            }
                        }
                    }
                    break;
                case eRaceEventGoalType.WinRacesWithUpgradeStage:
                    {
                        var winCount = 0;

                        // A failed count parse logs and skips the title; otherwise the upgrade
                        // stage comes from GoalTarget2.
                        var success = int.TryParse(prize.PrizeBand.GoalTarget, out winCount);
                        if (!success)
                        {
                            Debug.LogError("EventPrizeScreen.ShowNextPrize() WinRacesWithUpgradeStage: Failed to parse {0}", prize.PrizeBand.GoalTarget);
                        }
                        else
                        {
                            var stage = EnumUtils.Parse<CarUpgrades.eCarUpgradePack>(prize.PrizeBand.GoalTarget2);
                            // BasePack counts as racing without a pro pack, so it gets its own
                            // text and no stage name.
                            if (stage == CarUpgrades.eCarUpgradePack.BasePack)
                            {
                                if (winCount > 1)
                                {
                                    PrizeTitle.text = Language.Format("TEXT_EVENT_PRIZE_SCREEN_WIN_WITHOUT_PRO_PACK_GOAL", prize.PrizeBand.GoalTarget, displayedEventName).ToUpper();
                                }
                                else
                                {
                                    PrizeTitle.text = Language.Format("TEXT_EVENT_PRIZE_SCREEN_ONE_WIN_WITHOUT_PRO_PACK_GOAL", prize.PrizeBand.GoalTarget, displayedEventName).ToUpper();
                                }
                            }
                            else
                            {
                                if (winCount > 1)
                                {
                                    // The stage name is localised through the tag "TEXT_" plus the
                                    // upper-cased enum name, so a member named X looks up
                                    // "TEXT_X".
                                    PrizeTitle.text = Language.Format("TEXT_EVENT_PRIZE_SCREEN_WIN_WITH_UPGRADE_STAGE_GOAL", prize.PrizeBand.GoalTarget, Language.Get("TEXT_" + stage.ToString().ToUpper()), displayedEventName).ToUpper();
                                }
                                else
                                {
                                    PrizeTitle.text = Language.Format("TEXT_EVENT_PRIZE_SCREEN_ONE_WIN_WITH_UPGRADE_STAGE_GOAL", prize.PrizeBand.GoalTarget, Language.Get("TEXT_" + stage.ToString().ToUpper()), displayedEventName).ToUpper();
                                }
                            }
                        }
                    }
                    break;
                case eRaceEventGoalType.RaceXTimesWithCarClass:
                    {
                        var raceXTimesWithCarClass_RaceCount = 0;

                        // GoalTarget is the race count, used only to choose singular or plural;
                        // GoalTarget2, the class, is passed through unlocalised.
                        var success = int.TryParse(prize.PrizeBand.GoalTarget, out raceXTimesWithCarClass_RaceCount);
                        if (!success)
                        {
                            Debug.LogError("EventPrizeScreen.ShowNextPrize() RaceXTimesWithCarClass: Failed to parse {0}", prize.PrizeBand.GoalTarget);
                        }
                        else
                        {
                            if (raceXTimesWithCarClass_RaceCount > 1)
                            {
                                PrizeTitle.text = Language.Format("TEXT_EVENT_PRIZE_SCREEN_RACE_WITH_A_CAR_CLASS_GOAL", prize.PrizeBand.GoalTarget, prize.PrizeBand.GoalTarget2, displayedEventName).ToUpper();
                            }
                            else
                            {
                                PrizeTitle.text = Language.Format("TEXT_EVENT_PRIZE_SCREEN_ONE_RACE_WITH_A_CAR_CLASS_GOAL", prize.PrizeBand.GoalTarget, prize.PrizeBand.GoalTarget2, displayedEventName).ToUpper();
                            }
                        }
                    }
                    break;
            }
        }
        else
        {
            // An unknown award type still lets the prize list below be built and shown, just under
            // the previous title.
            Debug.LogError("ARG; Unhandled award type \"{0}\"!", prize.AwardType);
        }

        // Entries are added in band order, which is the order the rows appear in; XP and unknown
        // prize types add no row.
        foreach (var bandPrize in prize.PrizeBand.Prizes)
        {
            switch (bandPrize.PrizeTypeEnum)
            {
                case eRaceEventPrizeType.Cash:
                    // Cash text is formatted by Currency.Soft; this case also sets the static
                    // CashAwarded flag.
                    if (!int.TryParse(bandPrize.PrizeValue, out int cash))
                    {
                        Debug.LogError("ARG; Couldn't parse \"{0}\" as a Cash prize!", bandPrize.PrizeValue);
                    }
                    prizeList.Add(new EventPrizeScreen.PrizeListEntry() { PrizeText = Currency.Soft(cash), PrizeImage = null });
                    CashAwarded = true;
                    break;
                // Gold is formatted with Currency.Hard and adds no sync flag of its own.
                case eRaceEventPrizeType.Gold:
                    if (!int.TryParse(bandPrize.PrizeValue, out int gold))
                    {
                        Debug.LogError("ARG; Couldn't parse \"{0}\" as a Gold prize!", bandPrize.PrizeValue);
                    }
                    prizeList.Add(new EventPrizeScreen.PrizeListEntry() { PrizeText = Currency.Hard(gold), PrizeImage = null });
                    break;
                case eRaceEventPrizeType.XP:
                    {
                        // This prize get awarded through server RACE response
                    }
                    break;
                case eRaceEventPrizeType.Car:
                    {
                        // PrizeValue is a JSON object with VariantId, Manufacturer and LongName
                        // keys.
                        var carInfo = new JsonData();
                        try
                        {
                            carInfo = JsonMapper.ToObject(bandPrize.PrizeValue);
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogError("ARG; {0} when parsing a Car prize; this is probably because there was a problem with awarding the selected Variant (most likely the Variant doesn't exist). Skipping displaying this prize!", e.GetType().ToString());
                            // yield break ends Initialise at once: no list is shown, no continue
                            // wait happens and ContinueButton stays interactable.
                            yield break;
                        }

                        var variantId = string.Empty;
                        var manufacturer = string.Empty;
                        var carName = string.Empty;

                        // A missing key logs a warning and keeps the empty default; VariantId is
                        // read but not used below.
                        if (!carInfo.TryGetValue("VariantId", out variantId, string.Empty))
                        {
                            Debug.LogWarning("ARG; couldn't get the \"VariantId\" key from car prize data!");
                        }

                        if (!carInfo.TryGetValue("Manufacturer", out manufacturer, string.Empty))
                        {
                            Debug.LogWarning("ARG; couldn't get the \"Manufacturer\" key from car prize data!");
                        }
                        else
                        {
                            // Manufacturer and LongName hold text tags and are localised only when
                            // found, so a missing manufacturer gives text like " Name" with a
                            // leading space.
                            manufacturer = Language.Get(manufacturer);
                        }

                        if (!carInfo.TryGetValue("LongName", out carName, string.Empty))
                        {
                            Debug.LogWarning("ARG; couldn't get the \"LongName\" key from car prize data!");
                        }
                        else
                        {
                            carName = Language.Get(carName);
                        }

                        var carText = string.Format("{0} {1}", manufacturer, carName);

                        // IsCarSnapshot makes ShowPrizeList scale this row's image by 1.25.
                        prizeList.Add(new EventPrizeScreen.PrizeListEntry() { PrizeText = carText, PrizeImage = null, IsCarSnapshot = true });

                        // A won car changes both the owned-car list and the slot data, so both
                        // flags are added.
                        DataToSync = DataToSync | eProfileData.OwnedCars;
                        DataToSync = DataToSync | eProfileData.OwnedCarSlots;
                    }
                    break;
                case eRaceEventPrizeType.BronzeKeys:
                    // Only counts above 1 use the numbered plural text; 1, 0 or an unparsed value
                    // all show the single-key text.
                    if (!int.TryParse(bandPrize.PrizeValue, out int bronzeKeys))
                    {
                        Debug.LogError("ARG; Couldn't parse \"{0}\" as a number of Bronze keys!", bandPrize.PrizeValue);
                    }
                    var bronzeKeyText = bronzeKeys > 1 ? Language.Format("TEXT_BRONZE_KEYS", bronzeKeys)
                                                       : Language.Get("TEXT_BRONZE_KEY");
                    // Each key colour pairs with its own sprite and the shared BankBoxKeys flag.
                    prizeList.Add(new EventPrizeScreen.PrizeListEntry() { PrizeText = bronzeKeyText, PrizeImage = BronzeKeySprite });
                    DataToSync = DataToSync | eProfileData.BankBoxKeys;
                    break;
                case eRaceEventPrizeType.SilverKeys:
                    // Same rule as bronze: plural text only above 1, silver sprite, BankBoxKeys
                    // flag.
                    if (!int.TryParse(bandPrize.PrizeValue, out int silverKeys))
                    {
                        Debug.LogError("ARG; Couldn't parse \"{0}\" as a number of Silver keys!", bandPrize.PrizeValue);
                    }
                    var silverKeyText = silverKeys > 1 ? Language.Format("TEXT_SILVER_KEYS", silverKeys)
                                                       : Language.Get("TEXT_SILVER_KEY");
                    prizeList.Add(new EventPrizeScreen.PrizeListEntry() { PrizeText = silverKeyText, PrizeImage = SilverKeySprite });
                    DataToSync = DataToSync | eProfileData.BankBoxKeys;
                    break;
                case eRaceEventPrizeType.GoldKeys:
                    // Same rule as bronze: plural text only above 1, gold sprite, BankBoxKeys
                    // flag.
                    if (!int.TryParse(bandPrize.PrizeValue, out int goldKeys))
                    {
                        Debug.LogError("ARG; Couldn't parse \"{0}\" as a number of Gold keys!", bandPrize.PrizeValue);
                    }
                    var goldKeyText = goldKeys > 1 ? Language.Format("TEXT_GOLD_KEYS", goldKeys)
                                                   : Language.Get("TEXT_GOLD_KEY");
                    prizeList.Add(new EventPrizeScreen.PrizeListEntry() { PrizeText = goldKeyText, PrizeImage = GoldKeySprite });
                    DataToSync = DataToSync | eProfileData.BankBoxKeys;
                    break;
                case eRaceEventPrizeType.ProPack:
                    {
                        // PrizeClass is the class letter and PrizeValue the make; both go into the
                        // text as given.
                        var carClass = bandPrize.PrizeClass;
                        var carMake = bandPrize.PrizeValue;
                        var count = bandPrize.BlueprintOrProPackCount;

                        string proPackText;
                        if (count > 1)
                        {
                            // Classes "A" and "S" take the AN tag variant and every other class
                            // the A variant, matching the article before the class letter; the
                            // count picks single or multiple.
                            if (carClass == "A" || carClass == "S")
                            {
                                proPackText = Language.Format("TEXT_MULTIPLE_PRO_PACKS_FOR_AN_X_CLASS_MANUFACTURER", count, carClass, carMake);
                            }
                            else
                            {
                                proPackText = Language.Format("TEXT_MULTIPLE_PRO_PACKS_FOR_A_X_CLASS_MANUFACTURER", count, carClass, carMake);
                            }
                        }
                        else
                        {
                            if (carClass == "A" || carClass == "S")
                            {
                                proPackText = Language.Format("TEXT_PRO_PACK_FOR_AN_X_CLASS_MANUFACTURER", carClass, carMake);
                            }
                            else
                            {
                                proPackText = Language.Format("TEXT_PRO_PACK_FOR_A_X_CLASS_MANUFACTURER", carClass, carMake);
                            }
                        }

                        prizeList.Add(new EventPrizeScreen.PrizeListEntry() { PrizeText = proPackText, PrizeImage = null });
                        DataToSync = DataToSync | eProfileData.ProPacks;
                    }
                    break;
                case eRaceEventPrizeType.Blueprint:
                    {
                        // Uses names already localised on the band prize, unlike the car case,
                        // which localises tags itself.
                        var carText = string.Format("{0} {1}", bandPrize.LocalisedManufacturer, bandPrize.LocalisedCarName);
                        var prizeCount = bandPrize.BlueprintOrProPackCount;
                        if (prizeCount > 1)
                        {
                            prizeList.Add(new EventPrizeScreen.PrizeListEntry() { PrizeText = Language.Format("TEXT_MULTIPLE_BLUEPRINT_PIECES_FOR_X", prizeCount, carText), PrizeImage = null });
                        }
                        else
                        {
                            prizeList.Add(new EventPrizeScreen.PrizeListEntry() { PrizeText = Language.Format("TEXT_BLUEPRINT_PIECE_FOR_X", carText), PrizeImage = null });
                        }

                        // "Blueprint" probably refers to the 'Blueprint Pieces' part of the
                        // World Token row in the currency bar
                        DataToSync = DataToSync | eProfileData.BlueprintPieces;

                        // If we hit the slot cap, Car prizes are re-awarded as
                        // Blueprint Piece prizes.
                        DataToSync = DataToSync | eProfileData.OwnedCars;
                        DataToSync = DataToSync | eProfileData.OwnedCarSlots;
                    }
                    break;
                default:
                    {
                        // The value, not the type, is logged, and no row is added.
                        Debug.LogError("WAT: Trying to show unhandled prize type: \"{0}\"!", bandPrize.PrizeValue);
                    }
                    break;
            }

            // Achievements is flagged once per band prize of any type, including XP and unknown
            // ones.
            DataToSync = DataToSync | eProfileData.Achievements;
        }

        // Rows are built before the wait, so the player sees the full list while the coroutine
        // idles.
        ShowPrizeList(prizeList);

        // Polls once per frame; the coroutine stays suspended here until UI_Continue sets the
        // flag.
        while (!ContinueButtonPressed)
        {
            yield return null;
        }

        // The button is disabled after the press and re-enabled at the start of the next
        // Initialise; the flag is then cleared so the next page waits again.
        ContinueButton.interactable = false;

        ContinueButtonPressed = false;
    }

    /// <summary>
    /// Replaces all active rows under PrizeList with one clone of the template per entry, in list
    /// order.
    /// </summary>
    private void ShowPrizeList(List<EventPrizeScreen.PrizeListEntry> prizeList)
    {
        // Deactivated before the search, because GetComponentsInChildren(false) skips inactive
        // objects, so the template is not found and destroyed.
        PrizeListEntryTemplate.gameObject.SetActive(false);

        // Destroy all the existing list items.
        foreach (var li in PrizeList.GetComponentsInChildren<EventPrizeScreenListItem>(false))
        {
            // Destroy takes effect at the end of the frame, so the old rows are still present
            // while the new ones are added.
            Destroy(li.gameObject);
        }

        // Enabled only for cloning, because Instantiate copies the active state; it is hidden
        // again at the end.
        PrizeListEntryTemplate.gameObject.SetActive(true);

        foreach (var prizeEntry in prizeList)
        {
            if (prizeList.Count > 0)
            {
                // Cloned without a parent, then attached with worldPositionStays false so the row
                // keeps its local layout values under PrizeList.
                var prizeItem = Instantiate(PrizeListEntryTemplate.gameObject).GetComponent<EventPrizeScreenListItem>();
                prizeItem.SetText(prizeEntry.PrizeText.ToUpper());
                if (prizeEntry.PrizeImage != null)
                {
                    prizeItem.PrizeImage.sprite = prizeEntry.PrizeImage;
                }
                else
                {
                    // Entries with no sprite hide the image object rather than show an empty
                    // image.
                    prizeItem.PrizeImage.gameObject.SetActive(false);
                }
                if (prizeEntry.IsCarSnapshot)
                {
                    // Multiplies the current scale, so the enlargement is applied to this clone
                    // only.
                    prizeItem.PrizeImage.transform.localScale *= 1.25f;
                }
                prizeItem.transform.SetParent(PrizeList.transform, false);
            }
        }

        PrizeListEntryTemplate.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets the flag that Initialise polls; it stays set until an Initialise run clears it at exit.
    /// </summary>
    public void UI_Continue()
    {
        ContinueButtonPressed = true;
    }
}
