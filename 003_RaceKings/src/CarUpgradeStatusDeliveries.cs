/*
 * Groups up to four upgrade deliveries, one per upgrade type, and any of them may be null. Get
 * maps a type to its slot, and InProgress and Ready delegate to that slot's delivery. Both return
 * false when the slot is empty or the type is unknown. Copy clones each present delivery, so the
 * copy shares no delivery objects with the source.
 */
using UnityEngine;

[DebuggableClass(DebugPanelFlags.ShowAllPublicFields)]
public class CarUpgradeStatusDeliveries
{
    public CarUpgradeStatusDelivery Power;
    public CarUpgradeStatusDelivery Weight;
    public CarUpgradeStatusDelivery Handling;
    public CarUpgradeStatusDelivery Braking;

    public CarUpgradeStatusDeliveries Copy()
    {
        var c = new CarUpgradeStatusDeliveries();
        if (this.Power != null) { c.Power = this.Power.Copy(); }
        if (this.Weight != null) { c.Weight = this.Weight.Copy(); }
        if (this.Handling != null) { c.Handling = this.Handling.Copy(); }
        if (this.Braking != null) { c.Braking = this.Braking.Copy(); }
        return c;
    }

    /// <summary>
    /// A false here does not imply Ready: an empty slot gives false for both.
    /// </summary>
    public bool InProgress(eUpgradeType upgradeType)
    {
        var delivery = this.Get(upgradeType);
        return delivery != null && delivery.InProgress();
    }

    public bool Ready(eUpgradeType upgradeType)
    {
        var delivery = this.Get(upgradeType);
        return delivery != null && delivery.Ready();
    }

    public CarUpgradeStatusDelivery Get(eUpgradeType upgradeType)
    {
        switch (upgradeType)
        {
            case eUpgradeType.Braking: return this.Braking;
            case eUpgradeType.Weight: return this.Weight;
            case eUpgradeType.Handling: return this.Handling;
            case eUpgradeType.Power: return this.Power;
            // Unknown types log an error and return null, which InProgress and Ready treat as no
            // delivery.
            default: Debug.LogError(Topic.CarUpgrades, "Unknown upgrade type {0}", upgradeType); return null;
        }
    }

    public override string ToString()
    {
        return string.Format("Power: {0}, Weight: {1}, Handling: {2}, Braking: {3}",
            (Power == null) ? "(null)" : Power.ToString(),
            (Weight == null) ? "(null)" : Weight.ToString(),
            (Handling == null) ? "(null)" : Handling.ToString(),
            (Braking == null) ? "(null)" : Braking.ToString()
            );
    }
}
