using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One prize shown in a list of an event's or a team's prizes (the prefab's icon says what kind of prize it is)
/// </summary>
public class GoalsScreenPrizeItem : MonoBehaviour
{
	[SerializeField]
	private Text PrizeText;

	public IEnumerator Initialise(PrizeBandPrize prize)
	{
		long amount;
		long.TryParse(prize.PrizeValue, out amount);

		switch (prize.PrizeTypeEnum)
		{
			case eRaceEventPrizeType.Cash:
				PrizeText.text = Currency.ScaleSoft(amount, true);
				break;

			case eRaceEventPrizeType.Gold:
				PrizeText.text = Currency.ScaleHard(amount);
				break;

			case eRaceEventPrizeType.Car:
				PrizeText.text = string.Format("{0} {1}", prize.LocalisedManufacturer, prize.LocalisedCarName);
				break;

			case eRaceEventPrizeType.Blueprint:
			case eRaceEventPrizeType.ProPack:
				PrizeText.text = string.Format("x{0}", prize.BlueprintOrProPackCount);
				break;

			default:
				PrizeText.text = string.Format("x{0}", amount);
				break;
		}

		yield break;
	}
}
