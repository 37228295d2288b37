/*
 * Schedules and cancels device-local reminders for timed race events, the hourly bonus, car
 * upgrade deliveries, car services, car reservation expiry, new dealer stock and player
 * inactivity. SetupAllLocalNotifications runs every category in turn, and each public setup method
 * first checks the "LocalNotifs" player preference and returns early when it is off. Each category
 * turns a server Unix time into seconds from now using ServerClock.ServerUnixTime, and schedules
 * only when that number is positive. Notifications are keyed by tags built from the category plus
 * event or car identifiers, and the cancel methods rebuild the same tags so they match what setup
 * scheduled. All scheduling goes through AddLocalNotification, which adds the localised title and
 * converts special characters.
 */
using UnityEngine;

[DebuggableClass(DebugPanelFlags.None)]
public class NotificationsManager : HutchSingleton<NotificationsManager>
{
	
	//Enable/Disable methods
	public void EnableLocalNotifications(bool enable)
	{
		// Stored as 1 or 0 and then every category is set up again; when disabled, each setup step
		// returns early, so nothing new is scheduled.
		PlayerPrefs.SetInt("LocalNotifs", enable ? 1 : 0);
		SetupAllLocalNotifications();
	}
	
	public bool LocalNotificationsEnabled()
	{
		// The default of 1 means notifications count as enabled for a player who has never changed
		// the setting.
		return PlayerPrefs.GetInt("LocalNotifs", 1) == 1;
	}
	
	//BOOT UP METHODS
	void Awake()
	{
		//Register for notifications (note: method waits until GameSparks authenticated):
		StartCoroutine(HutchNotifications.RegisterForNotificationsCoroutine(true));
	}
	
	public void SetupAllLocalNotifications()
	{
		// Received notifications are processed before any category is scheduled again.
		HutchNotifications.ProcessReceivedNotifications();
		
		SetupEventNotifications();
		SetupHourlyBonusNotification();
		SetupAllUpgradeNotifications();
		SetupAllServiceCompleteNotifications();
		SetupAllCarReservationNotifications();
		SetupInactivityNotifications();
	}
	
	
	public void SetupEventNotifications()
	{
		if (!LocalNotificationsEnabled())
		{
			return;
		}
		
		// Each step records its name in stage so the catch block can log where an exception
		// happened; the plain throw then rethrows it with its stack trace intact.
		string stage = null;
		try
		{
			stage = "ev foreach";
			foreach (RaceEvent r in RaceEventManager.RaceEvents)
			{
				stage = "FTUE check";
				//Skip FTUE events
				if (r.FTUEEvent)
				{
					continue;
				}
					
				// The counter spans all time frames and notification entries of one event, so tags
				// come out as LN_Event_<name>_0, _1 and so on; it only advances when a
				// notification is actually scheduled.
				int index = 0;

				//Loop through their schedules
				stage = "evi foreach";
				foreach (TimeFrame t in r.Schedule.GetSortedTimeFrames(3))
				{
					//Check for multiple notifications:
					stage = "nd foreach";
					foreach (RaceEventNotificationData n in r.NotificationData)
					{
						//Work out how many seconds until the notification:
						stage = "notif time";
						// Counts back from either the frame start or the frame end. For example,
						// Start 100000 with SecondsBefore 3600 gives 96400; with the server time
						// at 90000, secondsUntil is 6400.
						int notifyTime = (n.When == RaceEventNotificationData.eWhen.Start) ? t.Start - (int)n.SecondsBefore : t.End - (int)n.SecondsBefore;
						int secondsUntil = notifyTime - ServerClock.ServerUnixTime;

						//Check if it is still in the future:
						if (secondsUntil > 0)
						{
							//Body:
							stage = "event name";
							string eventName = Language.Get(r.LocalisedTextTag);

							stage = "hours before";
							// Integer division truncates, so 7200 seconds gives 2 while 5400 gives
							// 1.
							int hoursBefore = (int)n.SecondsBefore / 60 / 60;

							stage = "startDateTime";
							var startDateTime = t.Start.FromUnixTimestamp().ToLocalTime();							
							
							stage = "startDate";
							// The weekday comes from the invariant culture, such as "Monday", and
							// becomes a language key like TEXT_MONDAY, so the day name is
							// localised rather than taken from the device culture.
							var startDate = Language.Get("TEXT_" + startDateTime.ToString("dddd", System.Globalization.CultureInfo.InvariantCulture).ToUpperInvariant());
							
							stage = "startTime";
							var startTime = startDateTime.ToString("HH:mm");

							stage = "endDateTime";
							var endDateTime = t.End.FromUnixTimestamp().ToLocalTime();
							
							stage = "endDate";
							var endDate = Language.Get("TEXT_" + endDateTime.ToString("dddd", System.Globalization.CultureInfo.InvariantCulture).ToUpperInvariant());
							
							stage = "endTime";
							var endTime = endDateTime.ToString("HH:mm");
	
							stage = "hours";
							// A frame lasting 183600 seconds is 51 hours, which splits into
							// eventDays 2 and eventHours 3.
							int eventHours = (t.End - t.Start) / 60 / 60;
							int eventDays = eventHours / 24;
							eventHours -= (eventDays * 24);
							
							//Tag:
							string tag = "LN_Event_" + r.EventName + "_" + index.ToString();
							index++;
							
							//Use the text from the CMS:
							stage = "bodyFormat";
							string bodyFormat = n.LocalisedNotificationText;
							
							//If you haven't set it use the default translated text:
							if (bodyFormat.StartsWith("TEXT_"))
							{
								bodyFormat = Language.Get(bodyFormat);
							}
							
							stage = "format";
							// Placeholders are {0} event name, {1} hours before, {2} start day,
							// {3} start time, {4} end day, {5} end time, {6} days and {7}
							// remaining hours.
							string body = string.Format(bodyFormat, eventName, hoursBefore, startDate, startTime, endDate, endTime, eventDays, eventHours);
		
							//Set up the notification:
							stage = "add";
							AddLocalNotification(tag, body, secondsUntil);
						}
					}
					
				}
			}
		}
		catch(System.Exception e)
		{
			Debug.LogException(e, "at stage {0} in SetupEventNotifications()", stage.Quote());
			throw;
		}
	}
	
	public void SetupHourlyBonusNotification()
	{
		if (!LocalNotificationsEnabled())
		{
			return;
		}
		
		var pp = ProfileManager.PlayerProfile;
		// Players who have not unlocked the event feed get no hourly bonus reminder.
		if (!pp.IsOnboardingFlagSet(eOnboardingFlag.EventFeedEnabled))
		{
			//Don't send hourly bonus notifications until player has unlocked the event feed
			return;
		}
		
		//How many seconds until their next bonus:
		int timeOfNextBonus = ProfileManager.PlayerProfile.LastHourlyBonus + 3600; //One hour after last
		// For example, a last bonus at 5000 puts the next one at 8600; with the server at 6000 the
		// reminder fires in 2600 seconds.
		int secondsUntilBonus = timeOfNextBonus - ServerClock.ServerUnixTime;

		if (secondsUntilBonus > 0)
		{
			// Unity's integer Random.Range excludes its upper bound, so this picks one of the keys
			// ending in 1, 2 or 3.
			string body = Language.Get("TEXT_NOTIF_HOURLY_BONUS_" + Random.Range(1, 4).ToString());
			AddLocalNotification("LN_HourlyBonus", body, secondsUntilBonus);
		}
	}
	
	public void SetupAllUpgradeNotifications()
	{
		if (!LocalNotificationsEnabled())
		{
			return;
		}
		
		foreach (Car c in ProfileManager.PlayerProfile.OwnedCars)
		{
			// Each owned car is checked for four upgrade types, and each type gets its own tag.
			CarUpgradeStatusDeliveries u = c.CarInstance.Status.CarUpgradeStatusDeliveries;
			SetupUpgradeNotification(c, u.Braking, eUpgradeType.Braking);
			SetupUpgradeNotification(c, u.Weight, eUpgradeType.Weight);
			SetupUpgradeNotification(c, u.Handling, eUpgradeType.Handling);
			SetupUpgradeNotification(c, u.Power, eUpgradeType.Power);
		}
	}
	
	private void SetupUpgradeNotification(Car car, CarUpgradeStatusDelivery upgradeStatus, eUpgradeType upgradeType)
	{
		// A null delivery means there is no pending order for that type, so nothing is scheduled.
		if (upgradeStatus != null)
		{
			int timeOfDelivery = upgradeStatus.DeliveredAt;
			int secondsUntilDelivery = timeOfDelivery - ServerClock.ServerUnixTime;
			
			if (secondsUntilDelivery > 0)
			{
				//The upgrade order has some time left on it
				SetupUpgradeNotification(car, upgradeType, secondsUntilDelivery);
			}
		}
	}
	
	/// <summary>
	/// Public overload with its own enabled check, because it can be called directly when an order
	/// is placed.
	/// </summary>
	public void SetupUpgradeNotification(Car car, eUpgradeType upgradeType, int secsUntilDelivery)
	{
		if (!LocalNotificationsEnabled())
		{
			return;
		}
		
		string tag = GetUpgradeTag(car, upgradeType);
		
		string hrTypeName = UpgradesScreen.GetLocalisedUpgradeTypeString(upgradeType);
		string carName = Language.Get(car.CarInstance.Item.ShortName);
		string body = string.Format(Language.Get("TEXT_NOTIF_UPGRADE_ARRIVED"), hrTypeName, carName);
		
		AddLocalNotification(tag, body, secsUntilDelivery);
	}
	
	/// <summary>
	/// Uses the same tag builder as setup, so it cancels the matching notification.
	/// </summary>
	public void CancelUpgradeNotification(Car car, eUpgradeType upgradeType)
	{
		string tag = GetUpgradeTag(car, upgradeType);
		CancelLocalNotification(tag);
	}
	
	private string GetUpgradeTag(Car car, eUpgradeType upgradeType)
	{
		// Variant ID and car ID are joined with no separator, so variant "V1" and car 42 give
		// "V142" and a tag like "LN_Upgrade_V142_Power".
		string carID = string.Concat(car.CarInstance.Item.CarVariantID, car.CarInstance.CarID);
		return "LN_Upgrade_" + carID + "_" + upgradeType.ToString();
	}
	
	public void SetupAllServiceCompleteNotifications()
	{
		if (!LocalNotificationsEnabled())
		{
			return;
		}
		foreach (Car c in ProfileManager.PlayerProfile.OwnedCars)
		{
			// A completion time at or before the current server time schedules nothing.
			int timeOfCompletion = c.CarInstance.Timers.ServiceCompletionTime;
			int secondsUntilCompletion = timeOfCompletion - ServerClock.ServerUnixTime;

			if (secondsUntilCompletion > 0)
			{
				//The service has some time left on it
				SetupServiceCompleteNotification(c, secondsUntilCompletion);
			}
		}
	}
	public void SetupServiceCompleteNotification(Car car, int secsUntilComplete)
	{
		if (!LocalNotificationsEnabled())
		{
			return;
		}
		
		string tag = GetServiceCompleteTag(car);
		
		string carName = Language.Get(car.CarInstance.Item.ShortName);
		string body = string.Format(Language.Get("TEXT_NOTIF_SERVICE_COMPLETE"), carName);
		
		AddLocalNotification(tag, body, secsUntilComplete);
	}
	
	public void CancelServiceCompleteNotification(Car car)
	{
		string tag = GetServiceCompleteTag(car);
		CancelLocalNotification(tag);
	}
	
	private string GetServiceCompleteTag(Car car)
	{
		string carID = string.Concat(car.CarInstance.Item.CarVariantID, car.CarInstance.CarID);
		return "LN_Service_" + carID;
	}
	
	public void SetupAllCarReservationNotifications()
	{
		if (!LocalNotificationsEnabled())
		{
			return;
		}
		foreach (Car car in ProfileManager.PlayerProfile.OwnedCars)
		{
			SetupCarReservationNotifications(car.CarInstance);
		}
	}
	
	public void SetupCarReservationNotifications(CarInventoryInstance carInstance)
	{
		if (!LocalNotificationsEnabled())
		{
			return;
		}
		// Three reminders go out, at 48, 24 and 1 hour before the car is removed; the cancel
		// method below must list the same hours.
		SetupCarReservationNotification(carInstance, 48);
		SetupCarReservationNotification(carInstance, 24);
		SetupCarReservationNotification(carInstance, 1);
	}
	
	private void SetupCarReservationNotification(CarInventoryInstance carInstance, int hoursBeforeExpiry)
	{
		string tag = GetCarReservationTag(carInstance, hoursBeforeExpiry);
		
		//How long until the reservation expires
		int timeOfExpiry = carInstance.Timers.GhostCarRemovalTime;
		int secondsUntilExpiryStart = timeOfExpiry - ServerClock.ServerUnixTime;
		// With expiry 200000 seconds away, the 48-hour reminder comes at 200000 − 172800 = 27200
		// seconds. If expiry is only 30 hours away, the 48-hour reminder is skipped and the
		// 24-hour one fires in 6 hours.
		int secondsUntilNotification = secondsUntilExpiryStart - hoursBeforeExpiry * 60 * 60;
		
		if (secondsUntilNotification > 0)
		{
			string carName = Language.Get(carInstance.Item.ShortName);
			// The fee is 10% of the car's Hard value rounded up, so 125 gives 12.5, which becomes
			// 13.
			var resFeeGolds = Mathf.CeilToInt(carInstance.Item.Value.Hard * 0.1f);
			
			// The language key depends on the hour count, such as TEXT_NOTIF_RESERVE_CAR_24, and
			// is filled with the car name and the fee.
			string body = string.Format(Language.Get("TEXT_NOTIF_RESERVE_CAR_" + hoursBeforeExpiry.ToString()), carName, resFeeGolds);
			AddLocalNotification(tag, body, secondsUntilNotification);
		}
	}
	
	public void CancelCarReservationNotifications(CarInventoryInstance carInstance)
	{
		CancelLocalNotification(GetCarReservationTag(carInstance, 48));
		CancelLocalNotification(GetCarReservationTag(carInstance, 24));
		CancelLocalNotification(GetCarReservationTag(carInstance, 1));
	}
	
	private string GetCarReservationTag(CarInventoryInstance carInstance, int hoursBeforeExpiry)
	{
		string carID = string.Concat(carInstance.Item.CarVariantID, carInstance.CarID);
		return "LN_Reserve_" + carID + "_" + hoursBeforeExpiry.ToString();
	}
	
	/// <summary>
	/// The caller supplies the delay, so this method does no time arithmetic of its own.
	/// </summary>
	public void SetupNewDealerStocksNotification(int secsUntilNewStock)
	{
		if (!LocalNotificationsEnabled())
		{
			return;
		}
		string tag = "LN_NewDealerStock";
		string body = Language.Get("TEXT_NOTIF_NEW_DEALER_STOCK");
		
		AddLocalNotification(tag, body, secsUntilNewStock);
	}
	
	public void SetupInactivityNotifications()
	{
		if (!LocalNotificationsEnabled())
		{
			return;
		}
		// Seconds in a day; the inactivity reminders fire 1, 5 and 7 days from the moment setup
		// runs.
		int k = 86400;
		AddLocalNotification("LN_Inactivity1", Language.Get("TEXT_NOTIF_INACTIVITY_1"), k * 1);
		AddLocalNotification("LN_Inactivity5", Language.Get("TEXT_NOTIF_INACTIVITY_5"), k * 5);
		AddLocalNotification("LN_Inactivity7", Language.Get("TEXT_NOTIF_INACTIVITY_7"), k * 7);
	}
	
	/// <summary>
	/// Add a local notification with the specified tag and remaining time.
	/// </summary>
	/// <param name="tag">Tag must be unique to this notification.</param>
	/// <param name="body">Body text to be shown in the notification banner.</param>
	/// <param name="remaining">Time in seconds until notification is to be shown.</param>
	private void AddLocalNotification(string tag, string body, int remaining)
	{
		// The title is localised and passed through the same character conversion as the body.
		string title = Language.Get("TEXT_RACE_KINGS");
		
		HutchNotifications.AddLocalNotification(tag
			, ConvertSpecialCharacters(title)
			, ConvertSpecialCharacters(body)
			, (long)remaining);
		
		System.DateTime datetime = (DateTimeExtensions.UnixUtcNow() + remaining).FromUnixTimestamp();
	}
	
	/// <summary>
	/// Cancel a local notification with the specified <param name="tag">Tag.</param>.
	/// </summary>
	/// <param name="tag">Tag of the local notification to be cancelled</param>.
	private void CancelLocalNotification(string tag)
	{
		HutchNotifications.RemoveLocalNotification(tag);
	}
	
	private string ConvertSpecialCharacters(string instr)
	{
		// A null string is returned unchanged.
		if (instr == null)
		{
			return instr;
		}
		// Removes a sized tag wrapping a single space, then replaces ¤ with $ and ¦ with G.
		instr = instr.Replace("<size=\"1\"> </size>", string.Empty);
		return instr?.Replace("¤", "$")?.Replace("¦", "G");
	}
	
	[DebugButton("Send test notification in 10 seconds time")]
	void SendTestNotification()
	{
		// This goes straight to AddLocalNotification, so the test fires even when local
		// notifications are disabled.
		AddLocalNotification("Tag", "Body", 10);
	}
}
