/*
 * Caches the required Text component in Awake so other code can set it.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TickerItem : MonoBehaviour
{
    [HideInInspector] public Text TickerText;

    void Awake()
    {
        TickerText = GetComponent<Text>(); // Grab the text component
    }
}
