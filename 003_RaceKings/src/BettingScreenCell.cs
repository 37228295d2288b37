/*
 * Switches one betting-table cell's star, highlight and particle effect on or off together, so the
 * three always match.
 */
using UnityEngine;
using UnityEngine.UI;

public class BettingScreenCell : MonoBehaviour
{
    public Image Star;
    public Image Highlight;
    public GameObject Particles;

    public void Enable(bool enabled)
    {
        this.Star.enabled = enabled;
        this.Highlight.enabled = enabled;
        this.Particles.SetActive(enabled);
    }
}
