// The host's part of the game, as Unity does it when the Boot scene loads: the Boot GameObject with its
// inspector fields (blank placeholders: there is no art), the Boot component, then the frame loop.
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    const float FrameTime = 1f / 30f;
    const int Frames = 30 * 60;

    public static int Main()
    {
        var bootObject = new GameObject("Boot");
        bootObject.SetActive(false);
        Boot boot = bootObject.AddComponent<Boot>();
        boot.ZalnoviaLogo = Placeholder<Image>(bootObject, "ZalnoviaLogo");
        boot.CyneLinLogo = Placeholder<Image>(bootObject, "CyneLinLogo");
        boot.CopyrightText = Placeholder<Text>(bootObject, "CopyrightText");
        bootObject.SetActive(true);

        EngineLoop.Run(Frames, FrameTime);
        return 0;
    }

    static T Placeholder<T>(GameObject parent, string name) where T : Component
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child.AddComponent<T>();
    }
}
