/*
 * Builds the key shop list for silver or gold keys, chosen by Mode before Start runs: Start looks
 * up the matching store location, sets the sprite and title, then clones a row template for each
 * usable item. Only items whose reward type matches the mode and whose reward and price both
 * resolve become rows, capped at two. If none resolve the screen shows a store error and removes
 * itself; the template is destroyed once the clones exist.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuyKeysScreen : UIScreen
{
    private const int MaxItems = 2;

    [SerializeField]
    private Text Title;

    [SerializeField]
    private GameObject ButtonListRoot;

    [SerializeField]
    private BuyKeysScreenItem ListItemTemplate;

    [SerializeField]
    private GameObject CancelItem;

    [SerializeField]
    private Image KeyImage;

    [SerializeField]
    [Header("Sprites")]
    private Sprite GoldKeySprite;

    [SerializeField]
    private Sprite SilverKeySprite;

    public BankBoxPrize.eBoxType Mode;

    #region UIScreen
    protected override void Start()
    {
        base.Awake();

        // Find the current Store items.
        StoreManager.StoreItem[] storeItems = null;
        // Any other Mode value leaves storeItems null, so no rows are built and no error is shown.
        switch (Mode)
        {
            case BankBoxPrize.eBoxType.Silver:
                storeItems = StoreManager.Get.FindStoreLocationItems("Silver_Keys");

                KeyImage.sprite = SilverKeySprite;

                Title.text = Language.Get("TEXT_VAULT_SCREEN_BUY_SILVER_KEYS");

                break;
            case BankBoxPrize.eBoxType.Gold:
                storeItems = StoreManager.Get.FindStoreLocationItems("Gold_Keys");

                KeyImage.sprite = GoldKeySprite;

                Title.text = Language.Get("TEXT_VAULT_SCREEN_BUY_GOLD_KEYS");

                break;
        }

        if (storeItems != null)
        {
            if (storeItems.Length > MaxItems)
                Debug.LogWarning(Topic.Store, "There are {0} {1} Key items defined in StoreManager, but the Buy Keys screen can only display the first {2}!", storeItems.Length, Mode, MaxItems);

            // Add the first (upto) MaxItems buttons.
            int itemIndex = 0;
            foreach (var storeItem in storeItems)
            {
                // itemIndex counts only rows actually added, so skipped items don't use up a slot:
                // with three items where the first is the wrong type, the second and third become
                // the two rows.
                if (itemIndex >= MaxItems)
                    break;

                if ((Mode == BankBoxPrize.eBoxType.Silver && storeItem.m_rewardType == StoreManager.StoreItemReward.SilverKeys) ||
                    (Mode == BankBoxPrize.eBoxType.Gold && storeItem.m_rewardType == StoreManager.StoreItemReward.GoldKeys))
                {
                    string	rewardName;
                    int     rewardQuantity;
                    string	formattedPrice;

                    if (StoreManager.Get.GetItemReward(storeItem, out rewardName, out rewardQuantity) == true && 
                        StoreManager.Get.GetItemPrice(storeItem, out formattedPrice) == true)
                    {
                        AddNewItem(storeItem, rewardQuantity, formattedPrice);
                        ++itemIndex;
                    }
                }
            }

            // If there is no items loaded, then something wrong happened with StoreManager... but go back to the previous UIScreen anyway.
            if (itemIndex == 0)
            {
                // Removal doesn't return from Start, so the template cleanup below still runs.
                GenericDialogBoxes.ShowGenericCannotConnectToStoreError(null);
                ScreenManager.RemoveScreen(this, true);
            }
        }

        // Must follow the loop because every row is instantiated from this template; destroying it
        // keeps the blank template out of the list.
        DestroyImmediate(ListItemTemplate.gameObject);
        // Moves the cancel entry to the end of its sibling order.
        CancelItem.transform.SetAsLastSibling();
    }

    // Remove Key Screen to return to the Bank / Vault / Boxes screen.
    public override bool OnAndroidBackButtonPressed()
    {
        ScreenManager.RemoveScreen(this, true);

        return true;
    }
    #endregion

    #region Helper functions
    private void AddNewItem(StoreManager.StoreItem storeItem, int rewardQuantity, string formattedPrice)
    {
        BuyKeysScreenItem elem = Instantiate(ListItemTemplate.gameObject).GetComponent<BuyKeysScreenItem>();
        elem.transform.SetParent(ButtonListRoot.transform, false);

        elem.ItemLabel.text = Language.Format("TEXT_VAULT_SCREEN_PACKS", rewardQuantity);
        elem.PurchaseButtonText.text = formattedPrice;
        elem.StoreItem = storeItem;
        // Any mode other than Silver gets the gold sprite.
        elem.PurchaseSuccessSprite = (Mode == BankBoxPrize.eBoxType.Silver ? SilverKeySprite : GoldKeySprite);
    }
    #endregion
}
