using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using GameSparks.Core;
using UnityEngine;
using Xunit;

// The player's save file (P1SaveFile.sav) through PlayerProfile and ProfileManager.
public class ProfileTests
{
    static string DataRoot;

    // A fresh data folder for this test run (Application reads RACEKINGS_DATA_PATH once), removed at exit.
    [ModuleInitializer]
    internal static void UseFreshDataFolder()
    {
        if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("RACEKINGS_DATA_PATH")))
            return;
        DataRoot = Path.Combine(Path.GetTempPath(), "RaceKingsTests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("RACEKINGS_DATA_PATH", DataRoot);
        AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
        {
            if (Directory.Exists(DataRoot))
                Directory.Delete(DataRoot, true);
        };
    }

    static Car MakeCar(string variant, int id, int durability)
    {
        var car = new Car(new CarInventoryInstance());
        car.CarInstance.Item.CarVariantID = variant;
        car.CarInstance.CarID = id;
        car.CarInstance.Status.Durability = durability;
        car.CarInstance.Status.CarUpgradeStatus = new CarUpgradeStatus();
        return car;
    }

    [Fact]
    public void SavedProfileLoadsBackWithItsCarsCurrencyAndFlags()
    {
        try
        {
            ProfileManager.Reload();
            var profile = ProfileManager.PlayerProfile;
            profile.PlayerName = "Ann";
            profile.CurrentCash = 1234;
            profile.CurrentPremium = 56;
            profile.BronzeKeys = 1;
            profile.SilverKeys = 2;
            profile.GoldKeys = 3;
            profile.OwnedCars = new List<Car> { MakeCar("V1", 7, 4), MakeCar("V2", 9, 6) };
            profile.ActiveCarIndex = 1;
            profile.UpdateFTUEFlags(new GSData(new Dictionary<string, object>
            {
                { "ftueFlags", new Dictionary<string, object> { { "ChosenCar", true }, { "PlayedFirstRace", true } } },
            }));
            ProfileManager.Save();

            ProfileManager.Reload();
            profile = ProfileManager.PlayerProfile;

            Assert.Equal("Ann", profile.PlayerName);
            Assert.Equal(1234L, profile.CurrentCash);
            Assert.Equal(56L, profile.CurrentPremium);
            Assert.Equal(new[] { 1, 2, 3 }, new[] { profile.BronzeKeys, profile.SilverKeys, profile.GoldKeys });
            Assert.Equal(2, profile.OwnedCars.Count);
            Assert.Equal("V2", profile.GetActiveCar().CarInstance.Item.CarVariantID);
            Assert.Equal(9, profile.GetActiveCar().CarInstance.CarID);
            Assert.Equal(6, profile.GetActiveCar().CarInstance.Status.Durability);
            Assert.True(profile.IsOnboardingFlagSet(eOnboardingFlag.ChosenCar));
            Assert.True(profile.IsOnboardingFlagSet(eOnboardingFlag.PlayedFirstRace));
            Assert.False(profile.IsOnboardingFlagSet(eOnboardingFlag.ChosenName));
        }
        finally
        {
            PlayerProfile.Delete();
            ProfileManager.Reload();
        }
    }

    [Fact]
    public void SaveFileWithAMissingKeyGivesTheCodesDefault()
    {
        try
        {
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "P1SaveFile.sav"),
                "{\"plnm\":\"Bo\",\"curp\":\"77\",\"onbd\":\"ChosenName\"}");

            ProfileManager.Reload();
            var profile = ProfileManager.PlayerProfile;

            Assert.Equal("Bo", profile.PlayerName);
            Assert.Equal(77L, profile.CurrentPremium);
            Assert.Equal(2000L, profile.CurrentCash);
            Assert.Equal(2, profile.OwnedCarSlots);
            Assert.Empty(profile.OwnedCars);
            Assert.True(profile.IsOnboardingFlagSet(eOnboardingFlag.ChosenName));
        }
        finally
        {
            PlayerProfile.Delete();
            ProfileManager.Reload();
        }
    }

    // An old profile's fix-up sets every flag, also over an all-complete flag the profile already has.
    [Fact]
    public void SettingAllOnboardingFlagsOverAllCompleteKeepsThemSet()
    {
        EngineLoop.Reset();
        GS.TestResponder = request => new GSRequestData("{\"@class\":\".LogEventResponse\",\"scriptData\":{}}");
        try
        {
            var profile = ProfileManager.PlayerProfile;
            profile.SetOnboardingFlag(eOnboardingFlag.AllFTUEComplete);
            EngineLoop.Frame(1f / 30f);

            profile.SetAllOnboardingFlags();
            EngineLoop.Frame(1f / 30f);

            Assert.True(profile.IsOnboardingFlagSet(eOnboardingFlag.ChosenCar));
        }
        finally
        {
            GS.TestResponder = null;
            ProfileManager.Reload();
            EngineLoop.Reset();
        }
    }

    // The flag shows at once; the server's answer keeps it or, refused, takes it back.
    [Fact]
    public void AnOnboardingFlagTheServerRefusesIsNotKept()
    {
        EngineLoop.Reset();
        GS.TestResponder = request => request.GetString("params1") == "ChosenCar"
            ? new GSRequestData("{\"@class\":\".LogEventResponse\",\"scriptData\":{}}")
            : new GSRequestData("{\"@class\":\".LogEventResponse\",\"error\":{\"setFTUEFlag\":\"refused\"}}");
        try
        {
            var profile = ProfileManager.PlayerProfile;
            profile.SetOnboardingFlag(eOnboardingFlag.ChosenCar);
            profile.SetOnboardingFlag(eOnboardingFlag.ChosenName);
            Assert.True(profile.IsOnboardingFlagSet(eOnboardingFlag.ChosenName));

            EngineLoop.Frame(1f / 30f);

            Assert.True(profile.IsOnboardingFlagSet(eOnboardingFlag.ChosenCar));
            Assert.False(profile.IsOnboardingFlagSet(eOnboardingFlag.ChosenName));
        }
        finally
        {
            GS.TestResponder = null;
            ProfileManager.Reload();
            EngineLoop.Reset();
        }
    }
}
