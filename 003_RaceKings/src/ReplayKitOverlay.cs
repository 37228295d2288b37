/*
 * Keeps a single static overlay, created hidden from a Resources prefab and kept across scene
 * loads. ShowError fills it with a message and reveals it until UI_Dismiss hides it.
 */
using UnityEngine;

public class ReplayKitOverlay : MonoBehaviour
{
    private static ReplayKitOverlay Overlay;

    public UnityEngine.UI.Text MessageBoxText;

    public static void Create()
    {
        string path = "Screens/Widgets/ReplayKitOverlay";
        GameObject go = Resources.Load<GameObject>(path);

        if (go == null)
        {
            Debug.LogError("Failed to load ReplayKitOverlay from path: " + path);
            return;
        }

        GameObject instance = Instantiate(go) as GameObject;

        if (instance == null)
        {
            Debug.LogError("Failed to instantiate ReplayKitOverlay!");
            return;
        }

        // The component may be on a child of the prefab root, and that object is the one shown and
        // hidden.
        Overlay = instance.GetComponentInChildren<ReplayKitOverlay>();
        DontDestroyOnLoad(Overlay.gameObject);
        Overlay.gameObject.SetActive(false);
    }

    /// <summary>
    /// Enabled and ShowError use the static set by Create, so Create must have succeeded first.
    /// </summary>
    public static bool Enabled()
    {
        return Overlay.gameObject.activeInHierarchy;
    }

    public static void ShowError(string text)
    {
        Overlay.MessageBoxText.text = text;
        Overlay.gameObject.SetActive(true);
    }

    public void UI_Dismiss()
    {
        gameObject.SetActive(false);
    }
}
