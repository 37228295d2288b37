/*
 * Fills in one prize band widget. It shows an objective line built from the band's goal target and
 * one prize item for each recognised prize type. It then adds empty slots until there are at least
 * three.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TeamPrizeContainer : MonoBehaviour
{
    [SerializeField]
    private Text ObjectiveText;

    [SerializeField]
    private Transform PrizesList;

    [SerializeField]
    private GameObject EmptySlot;

    [SerializeField]
    private GameObject GoldPrize;

    [SerializeField]
    private GameObject CashPrize;

    [SerializeField]
    private GameObject CarPrize;

    [SerializeField]
    private GameObject KeyPrize;

    [SerializeField]
    private GameObject ProPackPrize;

    [SerializeField]
    private GameObject BlueprintPrize;

    /// <summary>
    /// Initialises the basic prize widget info.
    /// </summary>
    public void Initialise(PrizeBand prize)
    {
        // GoalTarget is compared as a string: exactly "1" uses the finish-first text, and any
        // other value is inserted into the top-N text.
        if (prize.GoalTarget == "1")
        {
            ObjectiveText.text = Language.Get("TEXT_TEAMS_FINISH_FIRST_CREW_PRIZE");
        }
        else
        {
            ObjectiveText.text = Language.Format("TEXT_TEAMS_TOP_N_CREW_PRIZE", prize.GoalTarget);
        }

        int itemCount = 0;

        foreach (PrizeBandPrize eventPrize in prize.Prizes)
        {
            GameObject prizeObject = null;

            // Parse the PrizeType into eRaceEventPrizeType if we haven't already.
            if(eventPrize.PrizeTypeEnum == eRaceEventPrizeType.None
            && !String.IsNullOrEmpty(eventPrize.PrizeType))
            {
                eventPrize.PrizeTypeEnum = EnumUtils.Parse<eRaceEventPrizeType>(eventPrize.PrizeType);
            }

            // All three key types share the KeyPrize template. Unrecognised types create nothing
            // and do not count towards the three slots.
            switch (eventPrize.PrizeTypeEnum)
            {
                case eRaceEventPrizeType.Cash:
                    prizeObject = Instantiate(CashPrize);
                    break;
                case eRaceEventPrizeType.Gold:
                    prizeObject = Instantiate(GoldPrize);
                    break;
                case eRaceEventPrizeType.Car:
                    prizeObject = Instantiate(CarPrize);
                    break;
                case eRaceEventPrizeType.BronzeKeys:
                case eRaceEventPrizeType.SilverKeys:
                case eRaceEventPrizeType.GoldKeys:
                    prizeObject = Instantiate(KeyPrize);
                    break;
                case eRaceEventPrizeType.ProPack:
                    prizeObject = Instantiate(ProPackPrize);
                    break;
                case eRaceEventPrizeType.Blueprint:
                    prizeObject = Instantiate(BlueprintPrize);
                    break;
                default:
                    break;
            }
            if (prizeObject != null)
            {
                GoalsScreenPrizeItem prizeItem = prizeObject.GetComponent<GoalsScreenPrizeItem>();
                prizeObject.transform.SetParent(PrizesList, false);
                // The item's Initialise coroutine runs on this container, so Unity stops it if
                // this container's object is destroyed or deactivated.
                StartCoroutine(prizeItem.Initialise(eventPrize));
                itemCount++;
            }
        }

        // Fill with empty slots for consistency.
        for(int i = itemCount; i < 3; i++)
        {
            GameObject emptySlot = Instantiate(EmptySlot);
            emptySlot.transform.SetParent(PrizesList, false);
            itemCount++;
        }

    }

}
