using System.Collections.Generic;
using GameSparks.Core;
using Xunit;

public partial class EconomyTests
{
    [Fact]
    public void VaultPrizeWeightsAddUpOverTheTiers()
    {
        var inner = new BankBoxPrizeGroup { Weight = 5, PrizeGroupPrizeEntries = { new BankBoxPrizeGroupEntry { Weight = 2 }, new BankBoxPrizeGroupEntry { Weight = 3 } } };
        var vault = new BankBoxPrizeGroup
        {
            Weight = 10,
            PrizeGroups = { inner, new BankBoxPrizeGroup { Weight = 7 } },
            PrizeGroupPrizeEntries = { new BankBoxPrizeGroupEntry { Weight = 1 } },
        };

        Assert.Equal(10 + (5 + 2 + 3) + 7 + 1, vault.GetTotalWeightOfGroup());
        Assert.Equal(5 + 7 + 1, vault.GetTotalWeightOfThisTier());
    }

    [Fact]
    public void UpgradeDeliveryTimeAndSkipCostForAStage()
    {
        var costs = new GSRequestData("{\"Power\":{\"Times\":[10,20,30,40,50],\"SkipCosts\":[1,2,3,4,5]}}").ToObject<UpgradeDeliveryPackCosts>();

        Assert.Equal(-1, costs.GetDeliveryTimeMinutes(eUpgradeType.Power, 1, 0));
        Assert.Equal(10, costs.GetDeliveryTimeMinutes(eUpgradeType.Power, 1, 1));
        Assert.Equal(30, costs.GetDeliveryTimeMinutes(eUpgradeType.Power, 2, 0));
        Assert.Equal(4, costs.GetSkipCost(eUpgradeType.Power, 2, 1));
        Assert.Equal(-1, costs.GetSkipCost(eUpgradeType.Power, 3, 0));
    }
}
