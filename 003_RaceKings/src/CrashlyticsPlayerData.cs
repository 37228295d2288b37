using Fabric.Crashlytics;

// The player's state attached to crash reports: balances, rank, active car and the event being raced.
public static class CrashlyticsPlayerData
{
	public static void Init()
	{
		UpdateCash();
		UpdateGold();
		UpdateRank();
		UpdateActiveCarVariant();
		CrashlyticsUserData.UpdateLevel();
	}

	public static void SetEvent(string eventName)
	{
		Crashlytics.SetKeyValue("Event", eventName);
	}

	public static void UpdateActiveCarVariant()
	{
		Car car = ProfileManager.PlayerProfile.GetActiveCar();
		Crashlytics.SetKeyValue("ActiveCar", car == null ? string.Empty : car.CarInstance.Item.CarVariantID);
	}

	public static void UpdateGold()
	{
		Crashlytics.SetKeyValue("Gold", ProfileManager.PlayerProfile.CurrentPremium.ToString());
	}

	public static void UpdateCash()
	{
		Crashlytics.SetKeyValue("Cash", ProfileManager.PlayerProfile.CurrentCash.ToString());
	}

	public static void UpdateRank()
	{
		Crashlytics.SetKeyValue("Rank", ProfileManager.PlayerProfile.Rank.ToString());
	}
}
