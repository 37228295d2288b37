/// <summary>
/// Cost tables for upgrade delivery. Besides two global settings, each upgrade type has arrays of
/// delivery times and skip costs, indexed by stage and level with three levels per stage.
/// UpgradeDeliveryPackCosts picks the table for an upgrade type, and every lookup returns -1 when
/// no entry applies.
/// </summary>
public class UpgradeDeliveryGlobalCosts
{
    public int AdSavesDeliveryMinutes;
    public int ExpediteFreeMinutesRemaining;

    public override string ToString()
    {
        return string.Format("AdSavesDeliveryMinutes: {0}; ExpediteFreeMinutesRemaining: {1}", AdSavesDeliveryMinutes, ExpediteFreeMinutesRemaining);
    }
}
public class UpgradeDeliveryPackTypeCosts
{
    public int[] Times;
    public int[] SkipCosts;

    public UpgradeDeliveryPackTypeCosts()
    {
    }

    /// <summary>
    /// Packs three levels per stage into one index: stage 1 level 1 is 0, stage 2 level 3 is 5.
    /// </summary>
    int GetIndex(int stage, int level)
    {
        return (stage - 1) * 3 + (level - 1);
    }
    public int GetSkipCost(int stage, int level)
    {
        // Stage 1 level 0 returns -1. Level 0 of later stages is not special-cased: stage 2, level
        // 0 gives index 2, the same slot as stage 1, level 3.
        if (stage == 1 && level == 0)
        {
            return -1;
        }
        int index = GetIndex(stage, level);
        // Indexes outside the array return -1 instead of throwing.
        if (index >= 0 && index < SkipCosts.Length)
        {
            return SkipCosts[index];
        }
        return -1;
    }
    public int GetDeliveryTimeMinutes(int stage, int level)
    {
        if (stage == 1 && level == 0)
        {
            return -1;
        }
        int index = GetIndex(stage, level);
        // Uses the same index rule and the same -1 cases as GetSkipCost, but on the Times array.
        if (index >= 0 && index < Times.Length)
        {
            return Times[index];
        }
        return -1;
    }

    public override string ToString()
    {
        return string.Format("Times: {0}, Costs: {1}", Times.Join(","), SkipCosts.Join(","));
    }
}
public class UpgradeDeliveryPackCosts
{
    public UpgradeDeliveryPackTypeCosts Brakes;
    public UpgradeDeliveryPackTypeCosts Weight;
    public UpgradeDeliveryPackTypeCosts Handling;
    public UpgradeDeliveryPackTypeCosts Power;

    /// <summary>
    /// Upgrade types without a table here return -1.
    /// </summary>
    public int GetSkipCost(eUpgradeType upgradeType, int stage, int level)
    {
        switch (upgradeType)
        {
            case eUpgradeType.Braking:
                return Brakes.GetSkipCost(stage, level);
            case eUpgradeType.Weight:
                return Weight.GetSkipCost(stage, level);
            case eUpgradeType.Handling:
                return Handling.GetSkipCost(stage, level);
            case eUpgradeType.Power:
                return Power.GetSkipCost(stage, level);
        }
        return -1;
    }
    public int GetDeliveryTimeMinutes(eUpgradeType upgradeType, int stage, int level)
    {
        switch (upgradeType)
        {
            case eUpgradeType.Braking:
                return Brakes.GetDeliveryTimeMinutes(stage, level);
            case eUpgradeType.Weight:
                return Weight.GetDeliveryTimeMinutes(stage, level);
            case eUpgradeType.Handling:
                return Handling.GetDeliveryTimeMinutes(stage, level);
            case eUpgradeType.Power:
                return Power.GetDeliveryTimeMinutes(stage, level);
        }
        return -1;
    }
    public override string ToString()
    {
        return string.Format("Brakes: {0}, Weight: {1}, Handling: {2}, Power: {3}", Brakes, Weight, Handling, Power);
    }
}
