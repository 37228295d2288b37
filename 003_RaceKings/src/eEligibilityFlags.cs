using System;

/// <summary>
/// Whether a car may enter a race event, and if not, which of the event's restrictions it breaks
/// </summary>
[Flags]
public enum eEligibilityFlags
{
	Eligible = 1 << 0,
	WrongCarModel = 1 << 1,
	WrongRarity = 1 << 2,
	WrongClass = 1 << 3,
	WrongUpgradeStage = 1 << 4,
	WrongManufacturer = 1 << 5,
	WrongLevel = 1 << 6
}
