using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What every race event has, whether it comes from the server (RaceEvent, ExpiredRaceEvent) or from the game's ladders (LadderRaceEvent)
/// </summary>
public abstract class RaceEventBase
{
	public string EventName = string.Empty;
	public string LocalisedTextTag = string.Empty;
	public string EventDescriptionLocTag = string.Empty;
	public string EntryRequirementLocTag = string.Empty;
	public string Tag = string.Empty;
	public string AssetBundle = string.Empty;
	public bool IsSlam;
	public bool WideTile;
	public int PartitionSize;
	public int SessionDurationSeconds;
	public eDisplayedClass DisplayedClass;
	public eDisplayedPrizeType DisplayedPrize;
	public EventSchedule Schedule = new EventSchedule();
	public List<PrizeBand> TopPrizes = new List<PrizeBand>();
	public List<RaceEvent.Restriction> Restrictions = new List<RaceEvent.Restriction>();
	public List<string> RestrictionsInfoStrings = new List<string>();

	/// <summary>
	/// Start of the event's current or next time frame (unix time)
	/// </summary>
	public int StartDate
	{
		get
		{
			int start, end;
			Schedule.GetCurrentOrNextStartAndEndTimes(out start, out end);
			return start;
		}
	}

	/// <summary>
	/// End of the event's current or next time frame (unix time)
	/// </summary>
	public int EndDate
	{
		get
		{
			int start, end;
			Schedule.GetCurrentOrNextStartAndEndTimes(out start, out end);
			return end;
		}
	}

	public Sprite LoadTileSprite()
	{
		return Resources.Load<Sprite>(string.Format("EventTiles/{0}", AssetBundle));
	}

	public bool IsPlayerEligibleInAnyOwnedCar()
	{
		return ProfileManager.PlayerProfile.OwnedCars.Exists(car => GetCarEligibility(car) == eEligibilityFlags.Eligible);
	}

	public eEligibilityFlags GetPlayerEligibilityInActiveCar()
	{
		return GetCarEligibility(ProfileManager.PlayerProfile.GetActiveCar());
	}

	public eEligibilityFlags GetCarEligibility(Car car)
	{
		if (car == null || car.CarInstance == null)
		{
			return 0;
		}

		return GetCarEligibility(car.CarInstance.Item, car.CarInstance.Status.CarUpgradeStatus);
	}

	/// <summary>
	/// A car meets the event's restrictions when it meets at least one restriction of each type the event has
	/// </summary>
	public eEligibilityFlags GetCarEligibility(CarInventoryItem carItem, CarUpgradeStatus upgradeStatus)
	{
		eEligibilityFlags flags = 0;

		foreach (RaceEvent.Restriction.eType type in Enum.GetValues(typeof(RaceEvent.Restriction.eType)))
		{
			List<RaceEvent.Restriction> restrictions = Restrictions.FindAll(x => x.Type == type);

			if (restrictions.Count > 0 && !restrictions.Exists(x => MeetsRestriction(x, carItem, upgradeStatus)))
			{
				flags |= EligibilityFlag(type);
			}
		}

		return flags == 0 ? eEligibilityFlags.Eligible : flags;
	}

	private static bool MeetsRestriction(RaceEvent.Restriction restriction, CarInventoryItem carItem, CarUpgradeStatus upgradeStatus)
	{
		string value = null;

		switch (restriction.Type)
		{
			case RaceEvent.Restriction.eType.Class:
				value = CarPerformanceParams.VisibleClass(carItem, upgradeStatus);
				break;

			case RaceEvent.Restriction.eType.CarModel:
				value = carItem.Model;
				break;

			case RaceEvent.Restriction.eType.Rarity:
				value = carItem.Rarity;
				break;

			case RaceEvent.Restriction.eType.UpgradeStage:
				value = UpgradeStage(upgradeStatus).ToString();
				break;

			case RaceEvent.Restriction.eType.Manufacturer:
				value = carItem.ModelData == null ? null : carItem.ModelData.Manufacturer;
				break;
		}

		return string.Equals(value, restriction.Condition1, StringComparison.OrdinalIgnoreCase);
	}

	private static CarUpgrades.eCarUpgradePack UpgradeStage(CarUpgradeStatus upgradeStatus)
	{
		if (upgradeStatus == null || upgradeStatus.PackFitted == CarUpgrades.BasePack)
		{
			return CarUpgrades.eCarUpgradePack.BasePack;
		}

		return upgradeStatus.PackFitted == CarUpgrades.ProPack ? CarUpgrades.eCarUpgradePack.ProPack : CarUpgrades.eCarUpgradePack.TuningPack;
	}

	private static eEligibilityFlags EligibilityFlag(RaceEvent.Restriction.eType type)
	{
		switch (type)
		{
			case RaceEvent.Restriction.eType.Class: return eEligibilityFlags.WrongClass;
			case RaceEvent.Restriction.eType.CarModel: return eEligibilityFlags.WrongCarModel;
			case RaceEvent.Restriction.eType.Rarity: return eEligibilityFlags.WrongRarity;
			case RaceEvent.Restriction.eType.UpgradeStage: return eEligibilityFlags.WrongUpgradeStage;
			default: return eEligibilityFlags.WrongManufacturer;
		}
	}
}
