/*
 * Creates the ScreenManager, NavbarManager and NewsTickerManager singletons, then pushes each
 * active UIScreen on this object or its children onto ScreenManager.
 */
using UnityEngine;

public class PushToStackOnPlay : MonoBehaviour
{
    public PushToStackOnPlay()
    {

    }

    private void Start()
    {
        PersistentSingleton<ScreenManager>.Create();
        PersistentSingleton<NavbarManager>.Create();
        PersistentSingleton<NewsTickerManager>.Create();

        UIScreen[] screens = this.GetComponentsInChildren<UIScreen>(false);

        foreach (UIScreen uiScreen in screens)
        {
            ScreenManager.PushScreen(uiScreen);
        }
    }
}
