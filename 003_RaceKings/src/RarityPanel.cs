/*
 * Shows at most one of four badge images for a rarity name. If any badge is unassigned, it hides
 * the whole panel and logs an error.
 */
using UnityEngine;
using UnityEngine.UI;

public class RarityPanel : MonoBehaviour
{
    public Image CommonBadge;
    public Image UncommonBadge;
    public Image RareBadge;
    public Image LegendaryBadge;


    public void SetRating(string rarityStr)
    {
        // Validation comes first so that a panel with missing badges ends up hidden rather than
        // being reactivated below.
        if (!IsSetUpProperly())
        {
            return; 
        }

        DisableAll();
        gameObject.SetActive(true);

        Car.Rarity rarity = Car.Rarity.Common;
        // Enum.Parse matches member names case-sensitively and also accepts numeric text. A null
        // or unknown name throws and leaves the Common fallback. A number outside the enum reaches
        // the default case, so all badges stay hidden.
        try
        {
            rarity = (Car.Rarity)(int)System.Enum.Parse(typeof(Car.Rarity), rarityStr);
        }
        catch (System.Exception)
        {
        }

        switch (rarity)
        {
            case Car.Rarity.Common:
                CommonBadge.gameObject.SetActive(true);
                break;
            case Car.Rarity.Uncommon:
                UncommonBadge.gameObject.SetActive(true);
                break;
            case Car.Rarity.Rare:
                RareBadge.gameObject.SetActive(true);
                break;
            case Car.Rarity.Legendary:
                LegendaryBadge.gameObject.SetActive(true);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Clears every assigned badge so that only the one chosen afterward shows.
    /// </summary>
    void DisableAll()
    {
        if (CommonBadge != null)
        {
            CommonBadge.gameObject.SetActive(false);
        }

        if (UncommonBadge != null)
        {
            UncommonBadge.gameObject.SetActive(false);
        }

        if (RareBadge != null)
        {
            RareBadge.gameObject.SetActive(false);
        }

        if (LegendaryBadge != null)
        {
            LegendaryBadge.gameObject.SetActive(false);
        }
    }
    
    bool IsSetUpProperly()
    {
        if(gameObject == null)
        {
            Debug.LogError(Topic.UI, "{0} has a null gameObject!?!", this.ToString());
            return false;
        }
        if(CommonBadge == null || UncommonBadge == null || RareBadge == null || LegendaryBadge == null)
        {
            // Hiding the panel keeps a half-configured set of badges off screen. The log names the
            // enclosing UIScreen when there is one.
            gameObject.SetActive(false);

            UIScreen uiscreen = GetComponentInParent<UIScreen>();
            Debug.LogError(Topic.UI, "ARG; a RarityPanel doesn't have its rarity badges assigned! ({0})", (uiscreen != null? "on screen "+ uiscreen.name.Quote() : "unknown screen"));
            return false;
        }       
        return true;
    }
}
