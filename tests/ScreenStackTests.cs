using UnityEngine;
using Xunit;

// Goes into tests/ScreenTests.cs once ScreenManager and NameEntryScreen compile (they wait for Car, RaceEvent, Currency).
[Collection("EngineLoop")]
public class ScreenStackTests
{
    class StackScreen : UIScreen
    {
        public bool HasFocus;

        public override void Focused(bool nowFocused)
        {
            HasFocus = nowFocused;
        }
    }

    // a screen "prefab" the way the game has them: inactive until ScreenManager makes its copy. With no
    // ScreenManager cameras (they come from prefabs too) the screens keep their own sort order.
    static GameObject ScreenPrefab(string name)
    {
        var prefab = new GameObject(name);
        var screen = prefab.AddComponent<StackScreen>();
        screen.TransitionType = UIScreen.eTransitionType.None;
        screen.DoNotAdjustSortOrder = true;
        prefab.SetActive(false);
        return prefab;
    }

    [Fact]
    public void ScreensArePushedFocusedRemovedAndGoneBackFrom()
    {
        EngineLoop.Reset();
        PersistentSingleton<ScreenManager>.Create();
        EngineLoop.Frame(0.02f);

        ScreenManager.NewScreen(ScreenPrefab("First"));
        EngineLoop.Frame(0.02f);
        var first = (StackScreen)ScreenManager.TopScreen;
        Assert.Equal(1, ScreenManager.ScreenCount);
        Assert.True(first.HasFocus);

        ScreenManager.NewScreen(ScreenPrefab("Second"));
        EngineLoop.Frame(0.02f);
        var second = (StackScreen)ScreenManager.TopScreen;
        Assert.Equal(2, ScreenManager.ScreenCount);
        Assert.True(second.HasFocus);
        Assert.False(first.HasFocus);
        Assert.Same(first, second.ScreenBelowUs());

        second.OnBackButtonPressed();
        EngineLoop.Frame(0.02f);
        Assert.Equal(1, ScreenManager.ScreenCount);
        Assert.Same(first, ScreenManager.TopScreen);
        Assert.True(first.HasFocus);
        Assert.True(second == null);

        first.UI_RemoveThisScreen();
        EngineLoop.Frame(0.02f);
        Assert.Equal(0, ScreenManager.ScreenCount);
        EngineLoop.Reset();
    }

    [Fact]
    public void AllScreensGoEvenWhenTheTopOneWasDestroyedElsewhere()
    {
        EngineLoop.Reset();
        PersistentSingleton<ScreenManager>.Create();
        EngineLoop.Frame(0.02f);
        ScreenManager.NewScreen(ScreenPrefab("First"));
        ScreenManager.NewScreen(ScreenPrefab("Second"));
        EngineLoop.Frame(0.02f);
        Object.Destroy(ScreenManager.TopScreen.gameObject);
        EngineLoop.Frame(0.02f);

        Assert.True(System.Threading.Tasks.Task.Run(ScreenManager.RemoveAllScreens).Wait(5000));
        Assert.Equal(0, ScreenManager.ScreenCount);
        EngineLoop.Reset();
    }

    [Fact]
    public void ANameMustHaveSomethingInItAndAtMostThirtyCharacters()
    {
        Assert.True(NameEntryScreen.IsNameValid("Speedy Gonzales"));
        Assert.False(NameEntryScreen.IsNameValid(""));
        Assert.False(NameEntryScreen.IsNameValid("   "));
        Assert.True(NameEntryScreen.IsNameValid(new string('x', 30)));
        Assert.False(NameEntryScreen.IsNameValid(new string('x', 31)));
    }
}
