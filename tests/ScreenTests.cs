using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("EngineLoop")]
public class ScreenTests
{
    class TestScreen : UIScreen
    {
    }

    static T MakeScreen<T>(string name) where T : UIScreen
    {
        return new GameObject(name).AddComponent<T>();
    }

    [Fact]
    public void FadeTransitionsRunOverTheirDurationFrameByFrame()
    {
        EngineLoop.Reset();
        var screen = MakeScreen<TestScreen>("Screen");
        screen.TransitionDuration = 0.5f;

        screen.StartCoroutine(screen.TransitionIn());
        Assert.True(screen.Transitioning);
        EngineLoop.Run(3, 0.1f);
        Assert.InRange(screen.GetComponent<CanvasGroup>().alpha, 0.1f, 0.9f);
        EngineLoop.Run(5, 0.1f);
        Assert.Equal(UIScreen.eTransitionState.TransitionInComplete, screen.TransitionState);
        Assert.Equal(1f, screen.GetComponent<CanvasGroup>().alpha);

        screen.StartCoroutine(screen.TransitionOut(false, true));
        Assert.Equal(UIScreen.eTransitionState.TransitioningOut, screen.TransitionState);
        Assert.True(screen.DestroyAfterTransition);
        EngineLoop.Run(8, 0.1f);
        Assert.Equal(UIScreen.eTransitionState.TransitionOutComplete, screen.TransitionState);
        Assert.Equal(0f, screen.GetComponent<CanvasGroup>().alpha);
    }

    [Fact]
    public void ARemovedScreensCoroutineLoopsStopCallingBack()
    {
        EngineLoop.Reset();
        var screen = MakeScreen<TestScreen>("Screen");
        int calls = 0;
        float last = 0f;
        screen.NewCoroutineLoop(1f, t => { calls++; last = t; }).Start();
        EngineLoop.Run(3, 0.1f);
        Assert.True(calls > 0);

        Object.Destroy(screen.gameObject);
        EngineLoop.Frame(0.1f);
        int callsWhenRemoved = calls;
        EngineLoop.Run(20, 0.1f);

        Assert.True(screen.IsDestroyed);
        Assert.Equal(callsWhenRemoved, calls);
        Assert.True(last < 1f);
    }

    [Fact]
    public void BlackScreenFadesInThenOut()
    {
        EngineLoop.Reset();
        var blackScreen = MakeScreen<FadeBlackScreen>("Black");
        blackScreen.Screen = blackScreen.gameObject.AddComponent<Image>();
        blackScreen.Duration = 0.5f;

        blackScreen.StartCoroutine(blackScreen.FadeIn());
        EngineLoop.Run(2, 0.1f);
        Assert.True(blackScreen.Fading());
        EngineLoop.Run(5, 0.1f);
        Assert.False(blackScreen.Fading());
        Assert.Equal(blackScreen.EndColor, blackScreen.Screen.color);

        blackScreen.StartCoroutine(blackScreen.FadeOut());
        EngineLoop.Run(7, 0.1f);
        Assert.Equal(blackScreen.StartingColor, blackScreen.Screen.color);
    }

    [Fact]
    public void EnvironmentBlurEasesToItsTargetAndBack()
    {
        EngineLoop.Reset();
        var blur = new GameObject("Environment Camera").AddComponent<Camera>().gameObject.AddComponent<CameraBlur>();
        blur.BlurDuration = 0.5f;

        blur.BlurCameraOverTime(1f);
        EngineLoop.Run(3, 0.1f);
        Assert.InRange(blur.BlurAmount, 0.2f, 0.8f);
        EngineLoop.Run(5, 0.1f);
        Assert.Equal(1f, blur.BlurAmount);

        blur.BlurCameraOverTime(0f);
        EngineLoop.Run(8, 0.1f);
        Assert.Equal(0f, blur.BlurAmount);
    }

    [Fact]
    public void AHeldButtonIsHeldFromPressToRelease()
    {
        EngineLoop.Reset();
        var button = new GameObject("Increment").AddComponent<HeldButton>();
        var pointer = new UnityEngine.EventSystems.PointerEventData(null);
        var events = new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();

        ((UnityEngine.EventSystems.IPointerDownHandler)button).OnPointerDown(pointer);
        Assert.True(button.Held);
        Assert.Same(button.gameObject, events.currentSelectedGameObject);
        button.OnPointerUp(pointer);
        Assert.False(button.Held);

        button.interactable = false;
        button.OnPointerDown(pointer);
        Assert.False(button.Held);
    }

    [Fact]
    public void WithNoStringTableATagComesBackWithItsArgumentsApplied()
    {
        Assert.Equal("TEXT_OK", Language.Get("TEXT_OK"));
        Assert.Equal("3 of 5", Language.Format("{0} of {1}", 3, 5));
        Assert.Equal("TEXT_TEAMS_TEAM_IS_FULL_DIALOG_BODY", Language.Format("TEXT_TEAMS_TEAM_IS_FULL_DIALOG_BODY"));
    }
}
