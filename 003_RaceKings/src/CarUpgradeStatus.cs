/*
 * Tracks a car's fitted pack and four upgrade tracks: power, weight, handling and braking. Each
 * track has a stage from 1 up to CarUpgrades.GetNumStages(PackFitted) and a level from 0 to 2.
 * Both IncrementUpgrade overloads write through SetUpgradeStageAndLevel, which stores the new pair
 * and then runs Validate to repair any out-of-range field and report whether all were valid.
 * GetNumUpgradePips turns the whole state into one count. Instances hold only ints, so Copy's
 * shallow clone is a full independent copy.
 */
using System;
using System.Linq;
using UnityEngine;

[Serializable]
[DebuggableClass(DebugPanelFlags.EditAllPublicFields)]
public class CarUpgradeStatus
{
    public const int MIN_STAGE = UpgradeStageCounts.MinStage;
    public const int MIN_LEVEL = 0;

    /// <summary>
    /// Valid from 0 to 3. The pack sets the stage count, and packs 2 and 3 raise the minimum level
    /// for power and handling respectively.
    /// </summary>
    public int PackFitted;
    /// <summary>
    /// Stages start at 1 and levels at 0, the same defaults Reset restores.
    /// </summary>
    public int PowerStage = 1;
    public int PowerLevel;
    public int WeightStage = 1;
    public int WeightLevel;
    public int HandlingStage = 1;
    public int HandlingLevel;
    public int BrakingStage = 1;
    public int BrakingLevel;

    public CarUpgradeStatus Copy()
    {
        // NOTE: This requires only fields!
        return (CarUpgradeStatus) this.MemberwiseClone();
    }

    /// <summary>
    /// Compares every field by value, and returns false for a null argument rather than throwing.
    /// </summary>
    public bool EqualTo(CarUpgradeStatus rhs)
    {
        return rhs != null
               && PackFitted == rhs.PackFitted
               && PowerStage == rhs.PowerStage && PowerLevel == rhs.PowerLevel
               && WeightStage == rhs.WeightStage && WeightLevel == rhs.WeightLevel
               && HandlingStage == rhs.HandlingStage && HandlingLevel == rhs.HandlingLevel
               && BrakingStage == rhs.BrakingStage && BrakingLevel == rhs.BrakingLevel;
    }

    public void Reset()
    {
        PackFitted = 0;
        PowerStage = 1;
        PowerLevel = 0;
        WeightStage = 1;
        WeightLevel = 0;
        HandlingStage = 1;
        HandlingLevel = 0;
        BrakingStage = 1;
        BrakingLevel = 0;
    }

    [DebugButton("Reset Upgrades")]
    void DebugReset()
    {
        Reset();
        // Unlike Reset alone, this also saves the profile.
        ProfileManager.Save();
    }

    /// <summary>
    /// Only a level of exactly 3 is lowered to 2 with a warning. Any other out-of-range level is
    /// left for Validate to reset to its minimum.
    /// </summary>
    void FixOldMaxLevels()
    {
        if (this.PowerLevel > 2 && this.PowerLevel <= 3)
        {
            Debug.LogWarning(Topic.Car, "PowerLevel was valid for old upgrades limit, but is now too high: {0}, resetting to: {1}", PowerLevel, 2);
            this.PowerLevel = 2;
        }

        if (this.WeightLevel > 2 && this.WeightLevel <= 3)
        {
            Debug.LogWarning(Topic.Car, "WeightLevel was valid for old upgrades limit, but is now too high: {0}, resetting to: {1}", WeightLevel, 2);
            this.WeightLevel = 2;
        }

        if (this.HandlingLevel > 2 && this.HandlingLevel <= 3)
        {
            Debug.LogWarning(Topic.Car, "HandlingLevel was valid for old upgrades limit, but is now too high: {0}, resetting to: {1}", HandlingLevel, 2);
            this.HandlingLevel = 2;
        }

        if (this.BrakingLevel > 2 && this.BrakingLevel <= 3)
        {
            Debug.LogWarning(Topic.Car, "BrakingLevel was valid for old upgrades limit, but is now too high: {0}, resetting to: {1}", BrakingLevel, 2);
            this.BrakingLevel = 2;
        }
    }

    /// <summary>
    /// Checks every field rather than stopping at the first bad one. Each invalid value is logged
    /// and replaced, stages by 1 and levels by their minimum, and false is returned if anything was
    /// replaced.
    /// </summary>
    public bool Validate()
    {
        bool status = true;

        var zero = 0;
        var one = 1;
        
        // Fixed first because the stage count and the minimum power and handling levels below all
        // depend on PackFitted.
        if (PackFitted < 0 || PackFitted > 3)
        {
            zero = 0;
            Debug.LogError(Topic.Car, "PackFitted is invalid: {0}, resetting to: {1}", PackFitted, zero);
            PackFitted = zero;
            status = false;
        }

        var numStages = CarUpgrades.GetNumStages(PackFitted);

        // An out-of-range stage is reset to 1, not clamped: with 3 stages, a PowerStage of 5
        // becomes 1.
        if (PowerStage < one || PowerStage > numStages)
        {
            Debug.LogError(Topic.Car, "PowerStage is invalid: {0}, resetting to: {1}", PowerStage, one);
            PowerStage = one;
            status = false;
        }

        if (WeightStage < one || WeightStage > numStages)
        {
            Debug.LogError(Topic.Car, "WeightStage is invalid: {0}, resetting to: {1}", WeightStage, one);
            WeightStage = one;
            status = false;
        }

        if (HandlingStage < one || HandlingStage > numStages)
        {
            Debug.LogError(Topic.Car, "HandlingStage is invalid: {0}, resetting to: {1}", HandlingStage, one);
            HandlingStage = one;
            status = false;
        }

        if (BrakingStage < one || BrakingStage > numStages)
        {
            Debug.LogError(Topic.Car, "BrakingStage is invalid: {0}, resetting to: {1}", BrakingStage, one);
            BrakingStage = one;
            status = false;
        }

        // Must run before the level checks; otherwise a level of 3 would be reset to the minimum
        // instead of lowered to 2.
        FixOldMaxLevels();

        // With pack 2, power levels below 2 are invalid, so PowerLevel 0 is reset to 2. Pack 3
        // does the same for handling below.
        var minPowerLevel = (PackFitted == 2) ? 2 : 0;
        if (PowerLevel < minPowerLevel || PowerLevel > 2)
        {
            Debug.LogError(Topic.Car, "PowerLevel is invalid: {0}, resetting to: {1}", PowerLevel, minPowerLevel);
            PowerLevel = minPowerLevel;
            status = false;
        }

        var minWeightLevel = 0;
        if (WeightLevel < minWeightLevel || WeightLevel > 2)
        {
            Debug.LogError(Topic.Car, "WeightLevel is invalid: {0}, resetting to: {1}", WeightLevel, minWeightLevel);
            WeightLevel = minWeightLevel;
            status = false;
        }

        var minHandlingLevel = (PackFitted == 3) ? 2 : 0;
        if (HandlingLevel < minHandlingLevel || HandlingLevel > 2)
        {
            Debug.LogError(Topic.Car, "HandlingLevel is invalid: {0}, resetting to: {1}", HandlingLevel, minHandlingLevel);
            HandlingLevel = minHandlingLevel;
            status = false;
        }

        var minBrakingLevel = 0;
        if (BrakingLevel < minBrakingLevel || BrakingLevel > 2)
        {
            Debug.LogError(Topic.Car, "BrakingLevel is invalid: {0}, resetting to: {1}", BrakingLevel, minBrakingLevel);
            BrakingLevel = minBrakingLevel;
            status = false;
        }

        return status;
    }

    /// <summary>
    /// Unknown types return false, with the outputs left at stage 1, level 0.
    /// </summary>
    public bool GetUpgradeStageAndLevel(eUpgradeType upgradeType, out int stage, out int level)
    {
        stage = 1;
        level = 0;

        switch (upgradeType)
        {
            case eUpgradeType.Braking:
            {
                stage = this.BrakingStage;
                level = this.BrakingLevel;
                return true;
            }

            case eUpgradeType.Weight:
            {
                stage = this.WeightStage;
                level = this.WeightLevel;
                return true;
            }

            case eUpgradeType.Handling:
            {
                stage = this.HandlingStage;
                level = this.HandlingLevel;
                return true;
            }

            case eUpgradeType.Power:
            {
                stage = this.PowerStage;
                level = this.PowerLevel;
                return true;
            }

            default:
            {
                return false;
            }
        }
    }

    /// <summary>
    /// The pair is stored before Validate runs, so an invalid pair is repaired rather than
    /// rejected. False can also come from some other field that was invalid, and an unknown type
    /// changes nothing.
    /// </summary>
    public bool SetUpgradeStageAndLevel(eUpgradeType upgradeType, int stage, int level)
    {
        switch (upgradeType)
        {
            case eUpgradeType.Braking:
            {
                this.BrakingStage = stage;
                this.BrakingLevel = level;
                return Validate();
            }

            case eUpgradeType.Weight:
            {
                this.WeightStage = stage;
                this.WeightLevel = level;
                return Validate();
            }

            case eUpgradeType.Handling:
            {
                this.HandlingStage = stage;
                this.HandlingLevel = level;
                return Validate();
            }

            case eUpgradeType.Power:
            {
                this.PowerStage = stage;
                this.PowerLevel = level;
                return Validate();
            }

            default:
            {
                return false;
            }
        }
    }

    /// <summary>
    /// With 3 stages, stage 2 level 2 can still rise to stage 3, but stage 3 level 2 cannot.
    /// </summary>
    public bool CanIncrementUpgrade(eUpgradeType upgradeType)
    {
        int stage;
        int level;

        if (GetUpgradeStageAndLevel(upgradeType, out stage, out level) == false)
        {
            return false;
        }

        if (level < 2)
        {
            return true;
        }

        var numStages = CarUpgrades.GetNumStages(PackFitted);

        if (stage < numStages)
        {
            return true;
        }

        // Neither is true
        return false;
    }

    /// <summary>
    /// Steps one level at a time, and rolls level 2 over to level 0 of the next stage: (1,2)
    /// becomes (2,0).
    /// </summary>
    public bool IncrementUpgrade(eUpgradeType upgradeType)
    {
        int stage;
        int level;

        if (GetUpgradeStageAndLevel(upgradeType, out stage, out level) == false)
        {
            return false;
        }

        if (level < 2)
        {
            level = level + 1;
        }
        else
        {
            var numStages = CarUpgrades.GetNumStages(PackFitted);

            if (stage < numStages)
            {
                stage = stage + 1;
                level = 0;
            }
            else
            {
                // This can happen if you go from 2 star to 3 star, pick an upgrade of level 2 and choose to buy. It would attempt to increment and keep them at the same point
                Debug.LogWarning(Topic.Car, "Can't upgrade from stage: {0}, level: {1} for upgrade {2} TODO: check for this", stage, level, upgradeType.ToString());
                // Returns without writing, so the state stays at its top.
                return false;
            }
        }

        return SetUpgradeStageAndLevel(upgradeType, stage, level);
    }

    /// <summary>
    /// Moves |amount| levels, up for positive amounts and down for negative ones, rolling across
    /// stages. It stops early at the top (last stage, level 2) or the bottom (stage 1, level 0),
    /// and zero only revalidates. With 3 stages, (1,1) and +4 gives (2,2); (2,0) and -1 gives
    /// (1,2).
    /// </summary>
    public bool IncrementUpgrade(eUpgradeType upgradeType, int amount)
    {
        int stage;
        int level;

        if (GetUpgradeStageAndLevel(upgradeType, out stage, out level) == false)
        {
            return false;
        }

        var numStages = CarUpgrades.GetNumStages(PackFitted);

        for (var i = 0; i < Mathf.Abs(amount); ++i)
        {
            level += (int) Mathf.Sign(amount);

            // Deal with going DOWN to the previous stage when we wrap level around bottom
            if (level < 0)
            {
                // Dropping below stage 1 leaves stage 0 and level -1 here, which the clamp turns
                // into (1,0).
                if (stage > 1)
                {
                    level = 2;
                }
                stage = stage - 1;
            }
            // Deal with going UP to the next stage when we wrap level around top
            else if (level > 2)
            {
                // At the last stage, level stays 3 and stage overshoots; the clamp brings both
                // back to (last stage, 2).
                if (stage < numStages)
                {
                    level = 0;
                }
                stage = stage + 1;
            }

            // Clamp to stage and level limits
            stage = Mathf.Clamp(stage, 1, numStages);
            level = Mathf.Clamp(level, 0, 2);

            // We hit a limit, stop!
            if ((stage == numStages && level == 2) || (stage == 1 && level == 0))
            {
                break;
            }
        }

        return SetUpgradeStageAndLevel(upgradeType, stage, level);
    }

    /// <summary>
    /// Sums a base figure from the pack with each track's progress. A track's progress is (stage -
    /// 1) times its levels per stage, plus its level above the minimum. With pack 0, power at stage
    /// 2 level 1 adds 1 * 3 + 1 = 4 pips.
    /// </summary>
    public int GetNumUpgradePips()
    {
        var pips = 0;

        if ((PackFitted == 2) || (PackFitted == 3) || (PackFitted == 1))
        {
            var power = 3; // Always 3 for power and handling (ignores pack fitted)
            // The base grows with pack 0's stage count: if GetNumStages(0) returned 3, this adds 4
            // * (9 - 1) + 1 = 33.
            var powerPips = (CarUpgrades.GetNumStages(0) * power);
            pips += 4*(powerPips - 1);
            pips += 1;
        }

        if ((PackFitted == 2) || (PackFitted == 3))
        {
            var weightBrake = 3; // Always 3 for weight and brake (ignores pack fitted)
            var weightBreakPips = (CarUpgrades.GetNumStages(1) * weightBrake);
            pips += 4*(weightBreakPips - 1);
            pips += 1;
        }

        var currentPowerStage = (PowerStage - 1);
        var minPowerLevel = (PackFitted == 2) ? 2 : 0;
        // A raised minimum shrinks the levels per stage: with pack 2, power has one level per
        // stage, so each power stage adds a single pip.
        var numPowerLevels = 2 - minPowerLevel + 1; // level limits are 0-2
        pips += (currentPowerStage*numPowerLevels);
        pips += PowerLevel - minPowerLevel;

        var currentWeightStage = (WeightStage - 1);
        var minWeightLevel = 0;
        var numWeightLevels = 2 - minWeightLevel + 1; // level limits are 0-2
        pips += (currentWeightStage*numWeightLevels);
        pips += WeightLevel - minWeightLevel;

        var currentHandlingStage = (HandlingStage - 1);
        var minHandlingLevel = (PackFitted == 3) ? 2 : 0;
        var numHandlingLevels = 2 - minHandlingLevel + 1; // level limits are 0-2
        pips += (currentHandlingStage*numHandlingLevels);
        pips += HandlingLevel - minHandlingLevel;

        var currentBrakingStage = (BrakingStage - 1);
        var minBrakingLevel = 0;
        var numBrakingLevels = 2 - minBrakingLevel + 1; // level limits are 0-2
        pips += (currentBrakingStage*numBrakingLevels);
        pips += BrakingLevel - minBrakingLevel;

        return pips;
    }

    public override string ToString()
    {
        return string.Format(
            "PackFitted [{0}] PowerStage [{1}] PowerLevel [{2}] WeightStage [{3}] WeightLevel [{4}] HandlingStage [{5}] HandlingLevel [{6}] BrakingStage [{7}] BrakingLevel [{8}]",
            PackFitted,
            PowerStage, PowerLevel, 
            WeightStage, WeightLevel, 
            HandlingStage, HandlingLevel, 
            BrakingStage, BrakingLevel
            );
    }
}
