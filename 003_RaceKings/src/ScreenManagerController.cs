using UnityEngine;

public class ScreenManagerController : MonoBehaviour {

    public void UI_NewScreen( string screenName ) {
        // Passing only a name lets a UI event in the inspector call this with a single string
        // argument.
        ScreenManager.NewScreenAsync( screenName );
    }

    /// <summary>
    /// Create a new screen if one of screenName type is not already present.
    /// If it is present, then just move it to the front
    /// </summary>
    /// <param name="screenName"></param>
    public void UI_NewScreenIfNotAlreadyPresent( string screenName ) {
        ScreenManager.NewScreenAsync( screenName, null, true );
    }

    // Create a new screen if one of screenName type is not already present.
    // If it is present, then just move it to the front
    public void UI_NewScreenOrForceExistingScreenToFront( string screenName ) {
        // Like the method above, but the two extra flags also bring an existing screen to the
        // front.
        ScreenManager.NewScreenAsync(screenName, null, false, true, true);
    }

    public void UI_PopScreen() {
        ScreenManager.PopScreen();
    }

    public void UI_ShowBuyGoldScreen(){
        // Does nothing when the store is unavailable, so the caller gets no screen and no message.
        if( StoreManager.Get.IsStoreAvailable() ){
            ScreenManager.NewScreen<IAPScreen>();
        }
    }

    public void UI_LoadScene( string scene ) {
        ApplicationExtension.LoadLevel(scene);
    }

    public void UI_ReloadScene() {
        // Reloads the current scene by loading it again by its name.
        ApplicationExtension.LoadLevel( ApplicationExtension.loadedLevelName );
    }

    public void UI_RemoveAllScreens()
    {
        ScreenManager.RemoveAllScreens();
    }
}
