// An owned car: the server's car inventory instance with what the screens ask of it.
public class Car
{
	public enum Rarity
	{
		Common,
		Uncommon,
		Rare,
		Legendary,
	}

	public enum ServicingStatus
	{
		Ok,
		NeedsService,
		IsBeingServiced,
	}

	public CarInventoryInstance CarInstance;

	public Car()
	{
		CarInstance = new CarInventoryInstance();
	}

	public Car(CarInventoryInstance carInstance)
	{
		CarInstance = carInstance;
	}

	// What selling the car pays: the owned share of its value.
	public int SellValue
	{
		get { return CarInstance.Item.Value.Hard * CarInstance.Status.PercentageOwned / 100; }
	}

	// Whether the car can race the given number of laps.
	public ServicingStatus CanRace(int laps)
	{
		if (CarInstance.Timers.ServiceCompletionTime > ServerClock.ServerUnixTime)
		{
			return ServicingStatus.IsBeingServiced;
		}
		if (CarInstance.Status.Durability < laps)
		{
			return ServicingStatus.NeedsService;
		}
		return ServicingStatus.Ok;
	}

	// Fix up missing or invalid data from the server; false if anything needed fixing.
	public bool Validate()
	{
		bool valid = true;
		if (CarInstance.Status == null)
		{
			Debug.LogError(Topic.Cars, "Car {0} has no status, setting to default", CarInstance.Item.CarVariantID);
			CarInstance.Status = new CarStatus();
			valid = false;
		}
		if (CarInstance.Timers == null)
		{
			Debug.LogError(Topic.Cars, "Car {0} has no timers, setting to default", CarInstance.Item.CarVariantID);
			CarInstance.Timers = new CarTimers();
			valid = false;
		}
		if (CarInstance.Status.CarUpgradeStatusDeliveries == null)
		{
			Debug.LogError(Topic.Cars, "Car {0} has no upgrade status deliveries, setting to default", CarInstance.Item.CarVariantID);
			CarInstance.Status.CarUpgradeStatusDeliveries = new CarUpgradeStatusDeliveries();
			valid = false;
		}
		if (CarInstance.Status.CarUpgradeStatus == null)
		{
			Debug.LogError(Topic.Cars, "Car {0} has null upgrades, setting to default", CarInstance.Item.CarVariantID);
			CarInstance.Status.CarUpgradeStatus = new CarUpgradeStatus();
			return false;
		}
		return CarInstance.Status.CarUpgradeStatus.Validate() && valid;
	}

	public override string ToString()
	{
		return string.Format("Car {0} ({1}): {2}", CarInstance.Item.CarVariantID, CarInstance.CarID, CarInstance.Status);
	}
}
