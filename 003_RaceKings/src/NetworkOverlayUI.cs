/*
 * Prefab settings that NetworkOverlay reads to delay and flash its message.
 */
using UnityEngine;

public class NetworkOverlayUI : MonoBehaviour
{
    public GameObject Message;
    public float SecsUntilMessage = 10.0f;
    public float MessageFlashSpeed = 2.0f;
}
