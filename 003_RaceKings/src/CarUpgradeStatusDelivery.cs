/*
 * Describes one upgrade delivery: the pack, stage and level it brings, and the server Unix time it
 * arrives at. InProgress and Ready split time at DeliveredAt, so exactly one of them is true at
 * any moment. AlreadyApplied compares the car's current values against the target.
 */
using UnityEngine;

[DebuggableClass(DebugPanelFlags.ShowAllPublicFields)]
public class CarUpgradeStatusDelivery
{
    public int Pack;
    public int Stage = 1;
    public int Level;
    public int DeliveredAt;

    public CarUpgradeStatusDelivery Copy()
    {
        // NOTE: This requires only fields!
        return (CarUpgradeStatusDelivery)this.MemberwiseClone();
    }

    public bool InProgress()
    {
        // At exactly DeliveredAt the delivery counts as ready, not in progress.
        return ServerClock.ServerUnixTime < DeliveredAt;
    }

    public bool Ready()
    {
        return ServerClock.ServerUnixTime >= DeliveredAt;
    }

    /// <summary>
    /// Compares pack, then stage, then level, and returns true once the current values reach or
    /// pass the target. Against (1,2,0), current (1,1,2) gives false and (2,1,0) gives true.
    /// </summary>
    public bool AlreadyApplied(int currentPack, int currentStage, int currentLevel)
    {
        if (currentPack > Pack)
        {
            return true;
        }
        else if (currentPack < Pack)
        {
            return false;
        }

        if (currentStage > Stage)
        {
            return true;
        }
        else if (currentStage < Stage)
        {
            return false;
        }
        
        if (currentLevel >= Level)
        {
            return true;
        }

        return false;
    }

    public override string ToString()
    {
        return string.Format("Stage: {0}, Level: {1}, DeliveredAt: {2}, Ready?: {3}", Stage, Level, DeliveredAt.FromUnixTimestamp(), Ready());
    }
}
