/*
 * Exposes a UI Text so other code can set a header label.
 */
using UnityEngine;
using UnityEngine.UI;

public class MiscHeader : MonoBehaviour
{
    public Text Text;
}
