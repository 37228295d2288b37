/*
 * Builds a prize-band row with a "finish first" or "finish in top N" caption and exactly three
 * prize slots. Each non-XP prize instantiates the prefab for its type under PrizeItemGroup, and
 * empty prefabs fill any slots left over. A band with more than three non-XP prizes logs a warning
 * and shows only the first three.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardScreenPrizeEntry : MonoBehaviour
{
	[SerializeField]
	private Text PrizeDescription;

	[SerializeField]
	private Transform PrizeItemGroup;

	[Header("Prize Prefabs")]
	[SerializeField]
	private GameObject EmptyPrizePrefab;

	[SerializeField]
	private GoalsScreenPrizeItem CashPrizePrefab;

	[SerializeField]
	private GoalsScreenPrizeItem GoldPrizePrefab;

	[SerializeField]
	private GoalsScreenPrizeItem KeyPrizePrefab;

	[SerializeField]
	private GoalsScreenPrizeItem ProPackPrizePrefab;

	[SerializeField]
	private GoalsScreenPrizeItem BlueprintPrizePrefab;

	[SerializeField]
	private GoalsScreenPrizeItem CarPrizePrefab;

	public void Initialise(LeaderboardAssembler.Entry entry)
	{
		// A GoalTarget of 1 uses the "finish first" text. Any other value is passed into the top N
		// format.
		if (int.Parse(entry.PrizeBand.GoalTarget) == 1)
		{
			PrizeDescription.text = Language.Get("TEXT_LEADERBOARD_FINISH_FIRST_TO_WIN").ToUpper();
		}
		else
		{
			PrizeDescription.text = Language.Format("TEXT_LEADERBOARD_FINISH_IN_TOP_N_TO_WIN", entry.PrizeBand.GoalTarget).ToUpper();
		}
		int num = 0;
		foreach (PrizeBandPrize prize in entry.PrizeBand.Prizes)
		{
			// XP prizes are skipped and do not use up one of the three slots.
			if (prize.PrizeTypeEnum == eRaceEventPrizeType.XP)
			{
				continue;
			}
			if (num >= 3)
			{
				Debug.LogWarning(Topic.Ingame, "WAT: Each prize on the Leaderboard screen can't show more than three prizes, but a top-down goal for the {0} event has more than three (non-XP) prizes defined!", StringExtensions.Quote(RaceEventManager.CurrentRaceEventBase.EventName, false, false));
				break;
			}
			eRaceEventPrizeType pt = prize.PrizeTypeEnum;
			GameObject gameObject = null;
			switch (pt)
			{
			case eRaceEventPrizeType.None:
				gameObject = UnityEngine.Object.Instantiate(EmptyPrizePrefab);
				break;
			case eRaceEventPrizeType.Cash:
				gameObject = UnityEngine.Object.Instantiate(CashPrizePrefab.gameObject);
				break;
			case eRaceEventPrizeType.Gold:
				gameObject = UnityEngine.Object.Instantiate(GoldPrizePrefab.gameObject);
				break;
			case eRaceEventPrizeType.BronzeKeys:
			case eRaceEventPrizeType.SilverKeys:
			case eRaceEventPrizeType.GoldKeys:
				gameObject = UnityEngine.Object.Instantiate(KeyPrizePrefab.gameObject);
				break;
			case eRaceEventPrizeType.ProPack:
				gameObject = UnityEngine.Object.Instantiate(ProPackPrizePrefab.gameObject);
				break;
			case eRaceEventPrizeType.Blueprint:
				gameObject = UnityEngine.Object.Instantiate(BlueprintPrizePrefab.gameObject);
				break;
			case eRaceEventPrizeType.Car:
				gameObject = UnityEngine.Object.Instantiate(CarPrizePrefab.gameObject);
				break;
			}
			// The prefab for None may have no prize item component, so initialisation runs only
			// when one is present. It runs on the shared coroutine helper, not on this object.
			GoalsScreenPrizeItem component = gameObject.GetComponent<GoalsScreenPrizeItem>();
			if (component != null)
			{
				CoroutineHelper.StartCoroutine(component.Initialise(prize));
			}
			// Passing worldPositionStays as false keeps the prefab's local layout values under the
			// group.
			gameObject.transform.SetParent(PrizeItemGroup, worldPositionStays: false);
			num++;
		}
		// Pads up to three slots. Example: two non-XP prizes add one empty slot.
		for (; num < 3; num++)
		{
			GameObject gameObject2 = UnityEngine.Object.Instantiate(EmptyPrizePrefab);
			gameObject2.transform.SetParent(PrizeItemGroup, worldPositionStays: false);
		}
	}
}
