using System;
using GameSparks.Core;
using UnityEngine;
using Xunit;

// The maker's platform layer as the game uses it: NotificationsManager scheduling through HutchNotifications.
public class PlatformTests
{
    [Fact]
    public void AnUpgradeDeliveryReminderIsScheduledAtTheDeliverysTime()
    {
        EngineLoop.Reset();
        ServerClock.Synchronise(1700000000, 0);
        int deliveredAt = ServerClock.ServerUnixTime + 3600;
        ProfileManager.UpdateOwnedCars(new GSRequestData("{\"playerCars\":[{\"Item\":{\"CarVariantID\":\"v1\"},\"CarID\":3,"
            + "\"Status\":{\"CarUpgradeStatus\":{},\"CarUpgradeStatusDeliveries\":{\"Power\":{\"Stage\":1,\"Level\":2,\"DeliveredAt\":" + deliveredAt + "}}},"
            + "\"Timers\":{}}]}"));
        HutchNotifications.Scheduled.Clear();

        HutchSingleton<NotificationsManager>.Create().SetupAllLocalNotifications();

        Assert.True(HutchNotifications.Scheduled.TryGetValue("LN_Upgrade_v13_Power", out var reminder));
        Assert.InRange((reminder.FireTimeUtc - DateTime.UtcNow).TotalSeconds, 3590, 3600);
        Assert.False(HutchNotifications.Scheduled.ContainsKey("LN_Upgrade_v13_Handling"));
        Assert.True(HutchNotifications.Scheduled.ContainsKey("LN_Inactivity7"));

        HutchSingleton<NotificationsManager>.Get.CancelUpgradeNotification(ProfileManager.PlayerProfile.OwnedCars[0], eUpgradeType.Power);
        Assert.False(HutchNotifications.Scheduled.ContainsKey("LN_Upgrade_v13_Power"));
        HutchNotifications.Scheduled.Clear();
        ProfileManager.UpdateOwnedCars(new GSRequestData("{\"playerCars\":[]}"));
        EngineLoop.Reset();
    }
}
