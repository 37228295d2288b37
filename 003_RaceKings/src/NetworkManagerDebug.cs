/*
 * Builds an on-screen debug overlay that shows two network states, each as a pair of overlapping
 * labels in green and red where only the one matching the current state is visible. Create adds a
 * UI child under the given parent, gives it an overlay canvas at the screen reference resolution
 * and attaches this component. Awake then builds the labels, and Update toggles them every frame
 * from NetworkManager's connection checks.
 */
using UnityEngine;
using UnityEngine.UI;

public class NetworkManagerDebug : MonoBehaviour
{
    private Text OnlineText;
    private Text OfflineText;
    private Text ConnectedText;
    private Text DisconnectedText;

    public static NetworkManagerDebug Create(Transform parent)
    {
        var go = parent.AddUiChild("NetworkManagerDebug");

        go.AddOverlayCanvas(ScreenManager.ReferenceResolution);
        return go.AddComponent<NetworkManagerDebug>();
    }

    private void Awake()
    {
        var fontSize = new Vector2(200, 50);

        // Online and Offline share one anchor, so they sit on top of each other and Update shows
        // only one.
        OnlineText = gameObject.AddUiChild("Online", fontSize, new Vector2(0.01f, 1f)).AddText("Online", TextAnchor.MiddleLeft);
        OnlineText.color = Color.green;
        OfflineText = gameObject.AddUiChild("Offline", fontSize, new Vector2(0.01f, 1f)).AddText("Offline", TextAnchor.MiddleLeft);
        OfflineText.color = Color.red;

        ConnectedText = gameObject.AddUiChild("Connected", fontSize, new Vector2(0.01f, 0.95f)).AddText("Connected", TextAnchor.MiddleLeft);
        ConnectedText.color = Color.green;
        DisconnectedText = gameObject.AddUiChild("Disconnected", fontSize, new Vector2(0.01f, 0.95f)).AddText("Disconnected", TextAnchor.MiddleLeft);
        DisconnectedText.color = Color.red;
    }

    private void Update()
    {
        // Each check is queried twice per frame, once per label, so a pair could briefly disagree
        // if the state changes between calls.
        OnlineText.enabled = NetworkManager.IsNrtConnected();
        OfflineText.enabled = !NetworkManager.IsNrtConnected();

        ConnectedText.enabled = NetworkManager.IsRTConnectedToRival();
        DisconnectedText.enabled = !NetworkManager.IsRTConnectedToRival();
    }

}
