using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Core;
using UnityEngine;
using Xunit;

// The economy's tests that go through the rest of the game (ProfileManager, Car, the server plumbing).
public partial class EconomyTests
{
    [Fact]
    public void BalancesUpdateFromACurrencyResponseWithTheCap()
    {
        var data = new GSRequestData("{\"balance1\":1500,\"balance2\":30,\"creditcap\":true,\"currencyLimit\":2000}");

        Assert.True(CurrencyManager.UpdateBalances(data));

        Assert.Equal(1500L, ProfileManager.PlayerProfile.CurrentCash);
        Assert.Equal(30L, ProfileManager.PlayerProfile.CurrentPremium);
        Assert.True(CurrencyManager.Capped);
        Assert.Equal(2000L, CurrencyManager.CashLimit);
        Assert.False(CurrencyManager.UpdateBalances(new GSRequestData("{\"balance1\":10}")));
        Assert.Equal(10L, ProfileManager.PlayerProfile.CurrentCash);
        Assert.Equal(30L, ProfileManager.PlayerProfile.CurrentPremium);
    }

    [Fact]
    public void UpgradeCostForAStageAndNoIncrementPastTheLastStage()
    {
        var costs = new GSRequestData("{\"CarVariant\":\"v1\",\"Base\":{\"Power\":{\"Costs\":[100,200,300,400,500,600,700,800]}},"
            + "\"ProPack\":{\"Power\":{\"Costs\":[1000]}}}").ToObject<UpgradeCosts>();
        var delivery = new GSRequestData("{\"Class\":\"C\",\"Base\":{\"Power\":{\"Times\":[5,10,15],\"SkipCosts\":[1,2,3]}}}").ToObject<UpgradeDeliveryCosts>();

        Assert.Equal(-1, costs.GetCost(CarUpgrades.BasePack, eUpgradeType.Power, 1, 0));
        Assert.Equal(300, costs.GetCost(CarUpgrades.BasePack, eUpgradeType.Power, 2, 0));
        Assert.Equal(1000, costs.GetCost(CarUpgrades.ProPack, eUpgradeType.Power, 1, 1));
        Assert.Equal(15, delivery.GetDeliveryTimeMinutes(CarUpgrades.BasePack, eUpgradeType.Power, 2, 0));
        Assert.Equal(2, delivery.GetSkipCost(CarUpgrades.BasePack, eUpgradeType.Power, 1, 2));

        var status = new CarUpgradeStatus();
        for (int i = 0; i < 8; i++)
            Assert.True(status.IncrementUpgrade(eUpgradeType.Power));
        Assert.Equal(3, status.PowerStage);
        Assert.Equal(2, status.PowerLevel);
        Assert.False(status.CanIncrementUpgrade(eUpgradeType.Power));
        Assert.False(status.IncrementUpgrade(eUpgradeType.Power));
        Assert.Equal(3, status.PowerStage);
    }

    [Fact]
    public void ServicingLapsAndCostsFromTheServersCosts()
    {
        var model = new GSRequestData("{\"CarModel\":\"m1\",\"LapsGainedFromWatchingVideo\":3,\"LapsBeforeService\":[10,8,6],"
            + "\"ServicingCostsS1\":[50,75],\"ServicingTimes\":[30]}").ToObject<ServicingModelCosts>();

        Assert.Equal("m1", model.CarModel);
        Assert.Equal(3, model.LapsGainedFromWatchingVideo);
        Assert.Equal(8, model.GetLapsBeforeService(1));
        Assert.Equal(6, model.GetLapsBeforeService(9));
        Assert.Equal(75, model.GetServicingCostsS1(1));
        Assert.Equal(-1, model.GetServicingCostsS2(0));
        Assert.Equal(30, model.GetServicingTimesMinutes(4));
        Assert.Equal(0, model.GetLapsBeforeServiceProPack(0));
    }

    [Fact]
    public void NextGarageSlotCostFromTheSlotCosts()
    {
        EngineLoop.Reset();
        SlotCostManager slots = PersistentSingleton<SlotCostManager>.Create();
        Assert.Equal(-1, slots.GetCostOfSlot(3));

        TestServer.Answer("SlotCostsRequest", "{\"SlotCostData\":{\"MinCarsBeforeShowingPurchasableSlot\":2,\"FreeSlots\":2,\"CarSlotCosts\":[100,250]}}");
        var status = new GenericStatus();
        TestServer.Run(slots.GetSlotCostsCoroutine(status));
        GS.TestResponder = null;

        Assert.True(status == eGenericStatus.Success);
        Assert.Equal(2, slots.MinCarsBeforeShowingPurchasableSlot);
        Assert.Equal(0, slots.GetCostOfSlot(2));
        Assert.Equal(100, slots.GetCostOfSlot(3));
        Assert.Equal(250, slots.GetCostOfSlot(4));
        Assert.Equal(250, slots.GetCostOfSlot(9));
        EngineLoop.Reset();
    }

    [Fact]
    public void BlueprintCostToCompleteAndWhetherThePlayerQualifies()
    {
        EngineLoop.Reset();
        var blueprint = new CarBlueprintData { CarVariant = new CarInventoryItem { CarVariantID = "v1" }, Pieces = 4, PiecesRequired = 7 };
        ProfileManager.PlayerProfile.BlueprintPieces.Clear();
        ProfileManager.PlayerProfile.BlueprintPieces.Add(blueprint);

        Assert.Equal(4, BlueprintCostManager.GetBlueprintsRequiredToQualifyForPurchase(blueprint));
        Assert.True(BlueprintCostManager.DoesPlayerQualifyForBlueprintPurchase(blueprint));
        Assert.False(BlueprintCostManager.DoesPlayerQualifyForBlueprintPurchase(new CarBlueprintData { Pieces = 3, PiecesRequired = 7 }));

        BlueprintCostManager costs = PersistentSingleton<BlueprintCostManager>.Create();
        Assert.Equal(-1, costs.GetCostToComplete("v1", 3));
        TestServer.Answer("BlueprintCostRequest", "{\"blueprintCosts\":[{\"VariantID\":\"v1\",\"PiecesRequired\":3,\"Cost\":90}]}");
        TestServer.Run(costs.GetBlueprintCostsCoroutine(new GenericStatus()));
        GS.TestResponder = null;

        Assert.Equal(90, costs.GetCostToComplete("v1", 3));
        costs.CorrectCacheEntry("v1", 3, 120);
        Assert.Equal(120, costs.GetCostToComplete("v1", 3));
        ProfileManager.PlayerProfile.BlueprintPieces.Clear();
        EngineLoop.Reset();
    }

    [Fact]
    public void RaceBonusForAWager()
    {
        RaceBonusManager.CacheRaceBonusFromResponse(new GSRequestData("{\"BonusData\":[{\"Rank\":2,\"Stage\":1,"
            + "\"Bonuses\":[{\"Wager\":500,\"Bonus\":50},{\"Wager\":100,\"Bonus\":10},{\"Wager\":1000,\"Bonus\":120}]}]}"));

        Assert.Equal(10, RaceBonusManager.GetBonusByWager(100, 2, 1));
        Assert.Equal(50, RaceBonusManager.GetBonusByWager(999, 2, 1));
        Assert.Equal(120, RaceBonusManager.GetBonusByWager(5000, 2, 1));
        Assert.Equal(10, RaceBonusManager.GetBonusByWager(20, 2, 1));
        Assert.Equal(0, RaceBonusManager.GetBonusByWager(100, 3, 1));
        Assert.Equal(0, RaceBonusManager.GetBonusByWager(100, 10, 1));
    }

    [Fact]
    public void CarsEvaluatedUpgradesFromItsBars()
    {
        int power = (int)CarPerformanceParams.eTuningPackNumberOfBars.ProPack_Stage1_Level2;
        int handling = (int)CarPerformanceParams.eTuningPackNumberOfBars.BasePack_Stage2_Level2;
        int brakes = (int)CarPerformanceParams.eTuningPackNumberOfBars.PropropackStage_Stage1_Level2;

        CarUpgradeStatus status = CarEvaluationRules.GetCarUpgradeStatusFromPips(power, handling, 0, brakes, CarEvaluationRules.eTuningPackModes.POWERPACK);

        Assert.Equal(CarUpgrades.PowerPack, status.PackFitted);
        Assert.Equal("PowerPack", CarEvaluationRules.GetFittedPackFromNumber(status.PackFitted));
        Assert.Equal(1, status.PowerStage);
        Assert.Equal(1, status.PowerLevel);
        Assert.Equal(2, status.HandlingStage);
        Assert.Equal(1, status.HandlingLevel);
        Assert.Equal(CarUpgradeStatus.MIN_STAGE, status.WeightStage);
        Assert.Equal(CarUpgradeStatus.MIN_LEVEL, status.WeightLevel);
        Assert.Equal(CarUpgrades.ProPack, CarEvaluationRules.GetCarUpgradeStatusFromPips(power, 0, 0, 0, CarEvaluationRules.eTuningPackModes.HANDLINGPACK).PackFitted);
        Assert.Equal(CarUpgrades.BasePack, CarEvaluationRules.GetCarUpgradeStatusFromPips(handling, 0, 0, 0, CarEvaluationRules.eTuningPackModes.HANDLINGPACK).PackFitted);
    }

    [Fact]
    public void DealersInventoryParsedFromADealerResponse()
    {
        EngineLoop.Reset();
        ServerClock.Synchronise(1700000000, 0);
        TestServer.Answer("QueryCarDealer_v0150", "{\"numNewCars\":1,\"carList\":[{\"SlotIndex\":0,\"Car\":{\"CarVariantID\":\"v1\",\"InCarPool\":true,\"Rarity\":\"Rare\"}},"
            + "{\"SlotIndex\":1,\"Car\":{\"CarVariantID\":\"v2\",\"InCarPool\":true}}]}");
        List<DealerSlot> inventory = null;
        CarDealerManager.ForceRefreshOfDealerList();
        CarDealerManager.GetDealerInventory(list => inventory = list);
        EngineLoop.Run(5, 0.1f);
        GS.TestResponder = null;

        Assert.NotNull(inventory);
        Assert.Equal(2, inventory.Count);
        Assert.Equal("v1", inventory[0].Car.CarVariantID);
        Assert.Equal("Rare", inventory[0].Car.Rarity);
        Assert.Equal(1, inventory[1].SlotIndex);
        Assert.Equal(1, CarDealerManager.NumNewCarsInInventory);
        Assert.Same(inventory, CarDealerManager.DealerInventory);

        // A response with no car list is no parse failure.
        var errors = new List<string>();
        Application.LogCallback onLog = (message, stackTrace, type) => errors.Add(message);
        Application.logMessageReceived += onLog;
        TestServer.Answer("QueryCarDealer_v0150", "{\"numNewCars\":0}");
        CarDealerManager.ForceRefreshOfDealerList();
        CarDealerManager.GetDealerInventory(list => inventory = list);
        EngineLoop.Run(5, 0.1f);
        GS.TestResponder = null;
        Application.logMessageReceived -= onLog;

        Assert.Null(CarDealerManager.DealerInventory);
        Assert.DoesNotContain(errors, message => message.Contains("Failed to parse"));
        EngineLoop.Reset();
    }

    [Fact]
    public void AStorePurchaseFailsUnpaidAndLeavesTheBalance()
    {
        EngineLoop.Reset();
        CurrencyManager.UpdateBalances(new GSRequestData("{\"balance1\":700,\"balance2\":40}"));
        IAPManager iap = HutchSingleton<IAPManager>.Create();
        iap.m_IAPProducts = new[] { new IAPManager.IAP { m_sProductIdentifier = "gold_1", m_sGameItem = "Gold", m_nQuantity = 100 } };
        iap.StopStore();
        iap.StartStore();
        HutchSingleton<ZalnoviaStore>.Get.RequestProductList();
        var item = new StoreManager.StoreItem { m_sName = "Gold1", m_purchaseType = StoreManager.StoreItemType.IAP, m_sIAPProductId = "gold_1" };

        HutchSingleton<StoreManager>.Create().PurchaseItem(item);
        EngineLoop.Run(3, 0.1f);

        Assert.Equal(700L, ProfileManager.PlayerProfile.CurrentCash);
        Assert.Equal(40L, ProfileManager.PlayerProfile.CurrentPremium);
        iap.StopStore();
        EngineLoop.Reset();
    }
}
