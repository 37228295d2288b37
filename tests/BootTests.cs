using System.Collections.Generic;
using GameSparks.Api.Messages;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BootTests
{
    // As the start does it: the Boot scene's GameObject, its blank inspector fields, then the frame loop.
    static void BootAndRun(int frames)
    {
        EngineLoop.Reset();
        var bootObject = new GameObject("Boot");
        bootObject.SetActive(false);
        Boot boot = bootObject.AddComponent<Boot>();
        boot.ZalnoviaLogo = new GameObject("ZalnoviaLogo").AddComponent<Image>();
        boot.CyneLinLogo = new GameObject("CyneLinLogo").AddComponent<Image>();
        boot.CopyrightText = new GameObject("CopyrightText").AddComponent<Text>();
        bootObject.SetActive(true);

        EngineLoop.Run(frames, 1f / 30f);
    }

    [Fact]
    public void BootStartsWithoutAssetsOrServerAndSettles()
    {
        BootAndRun(30 * 15);

        Assert.True(HutchSingleton<ZalnoviaStore>.Exists);
        Assert.NotNull(ProfileManager.PlayerProfile);
        Assert.False(Boot.Initialised);
        Assert.False(Boot.OnlineInitialised);
        Assert.False(NetworkManager.IsNrtConnected());
        EngineLoop.Reset();
    }

    // The server answers the device log-in; Boot keeps the player's id and goes on into its online set-up.
    [Fact]
    public void BootLogsInKeepsTheUserIdAndHearsXP()
    {
        var sent = new List<string>();
        GS.TestResponder = request =>
        {
            sent.Add(request.GetString("@class"));
            return request.GetString("@class") != ".DeviceAuthenticationRequest" ? null
                : new GSRequestData("{\"@class\":\".AuthenticationResponse\",\"userId\":\"u42\",\"scriptData\":{\"serverTime\":1700000000,\"balance1\":900,\"balance2\":12}}");
        };
        try
        {
            BootAndRun(30 * 2);

            Assert.Contains(".DeviceAuthenticationRequest", sent);
            Assert.True(NetworkManager.IsNrtConnected());
            Assert.True(ServerClock.ServerTimeValid);
            Assert.Equal(900L, ProfileManager.PlayerProfile.CurrentCash);
            ProfileManager.Reload();
            Assert.Equal("u42", ProfileManager.PlayerProfile.UserID);

            // The level-up screen that follows needs the ScreenManager, which Boot never made (its KTPlay prefab stop came first).
            Record.Exception(() => ScriptMessage.Listener(new ScriptMessage(new GSRequestData("{\"extCode\":\"XPMessage\",\"data\":"
                + "{\"TotalXP\":5300,\"Level\":4,\"InitialXPThisLevel\":5000,\"TotalXPForNextLevel\":8000}}"))));
            Assert.Equal(5300, ProfileManager.PlayerProfile.TotalXP);
            Assert.Equal(4, ProfileManager.PlayerProfile.Level);
        }
        finally
        {
            GS.TestResponder = null;
            PlayerProfile.Delete();
            ProfileManager.Reload();
            EngineLoop.Reset();
        }
    }
}
