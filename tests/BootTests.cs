using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BootTests
{
    // As the start does it: the Boot scene's GameObject, its blank inspector fields, then the frame loop.
    [Fact]
    public void BootStartsWithoutAssetsOrServerAndSettles()
    {
        EngineLoop.Reset();
        var bootObject = new GameObject("Boot");
        bootObject.SetActive(false);
        Boot boot = bootObject.AddComponent<Boot>();
        boot.ZalnoviaLogo = new GameObject("ZalnoviaLogo").AddComponent<Image>();
        boot.CyneLinLogo = new GameObject("CyneLinLogo").AddComponent<Image>();
        boot.CopyrightText = new GameObject("CopyrightText").AddComponent<Text>();
        bootObject.SetActive(true);

        EngineLoop.Run(30 * 15, 1f / 30f);

        Assert.True(HutchSingleton<ZalnoviaStore>.Exists);
        Assert.NotNull(ProfileManager.PlayerProfile);
        Assert.False(Boot.Initialised);
        Assert.False(Boot.OnlineInitialised);
        EngineLoop.Reset();
    }
}
