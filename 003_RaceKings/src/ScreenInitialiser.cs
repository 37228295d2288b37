/*
 * Creates the persistent screen manager when awakened, then opens the assigned default screen only
 * if no screen is open yet.
 */
using UnityEngine;

public class ScreenInitialiser : MonoBehaviour
{
	[SerializeField]
	private GameObject DefaultScreen = null;
	
	// Use this for initialization
	void Awake ()
    {
        PersistentSingleton<ScreenManager>.Create();

        // When screens already exist, this is skipped, so no extra default screen is added on top
        // of them.
        if( ScreenManager.ScreenCount == 0 )
        {
            ScreenManager.NewScreen( DefaultScreen, false );
        }
	}
}
