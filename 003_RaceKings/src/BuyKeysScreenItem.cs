/*
 * Backs one key-pack row: the purchase handler plays the select sound, then buys the assigned
 * store item with the row's success sprite, or shows the store connection error if no item was
 * assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuyKeysScreenItem : MonoBehaviour
{
    public Text ItemLabel;
    public Text PurchaseButtonText;

    [SerializeField]
    private Button PurchaseButton;

    [HideInInspector]
    public StoreManager.StoreItem StoreItem;

    [HideInInspector]
    public Sprite PurchaseSuccessSprite;

    public void UI_Purchase()
    {
        AudioManager.PlaySfx(SFX.UI.Select);

        if (StoreItem != null)
            StoreManager.Get.PurchaseItem(StoreItem, PurchaseSuccessSprite);
        else
            GenericDialogBoxes.ShowGenericCannotConnectToStoreError(null);
    }
}
