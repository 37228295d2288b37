/*
 * Builds the gold purchase screen on Awake. It removes earlier product slots and clones the
 * template for each gold-reward item in the "Main_Gold" store location that has both an amount and
 * a price. Finally it hides the template.
 */
using UnityEngine;
using UnityEngine.UI;

public class IAPScreen : UIScreen
{
    [Header("IAP Screen")]

    [SerializeField]
    private GridLayoutGroup ProductGrid = null;

    [SerializeField]
    private GameObject ProductTemplate = null;

    [SerializeField]
    private Sprite GoldPurchaseSuccessSprite = null;


    /// <summary>
    /// buyPremium picks the gold wording; otherwise the cash wording is used.
    /// </summary>
    public static string GetInsufficientFundsPurchaseMoreText(bool buyPremium)
    {
        // Build "Purchase more {cash/gold}?" string
        string currencyText = buyPremium ? Language.Get("TEXT_GOLD") : Language.Get("TEXT_CASH");
        return Language.Format("TEXT_BUY_CASH_OR_GOLD", currencyText);
    }

    protected override void Awake()
    {
        base.Awake();

        PopulateProductList();
    }

    private void PopulateProductList()
    {
        // Delete all products except for the template, which we want to keep unchanged
        IAPProductSlot[] productSlots = ProductGrid.gameObject.GetComponentsInChildren<IAPProductSlot>(true);
        // The true argument includes inactive slots. DestroyImmediate removes them at once, before
        // new slots are added.
        for (int i = 0; i < productSlots.Length; ++i)
        {
            if (productSlots[i].ProductType != IAPProductSlot.eProductType.Template)
            {
                DestroyImmediate(productSlots[i].gameObject);
            }
        }

        // Get all gold items from the store
        StoreManager.StoreItem[] goldItems = StoreManager.Get.FindStoreLocationItems("Main_Gold");
        if (goldItems != null)
        {
            foreach (StoreManager.StoreItem item in goldItems)
            {
                if (item.m_rewardType == StoreManager.StoreItemReward.Gold)
                {
                    // Get the gold amount and price and build a product out of it
                    string unused;
                    string priceString;
                    int amount;
                    if (StoreManager.Get.GetItemReward(item, out unused, out amount) &&
                        StoreManager.Get.GetItemPrice(item, out priceString))
                    {
                        IAPProductSlot slot = Instantiate(ProductTemplate).GetComponent<IAPProductSlot>();
                        slot.name = "{0}: {1}".Args(item.m_purchaseType, item.m_sName);
                        slot.transform.SetParent(ProductGrid.transform, false);
                        slot.ProductType = IAPProductSlot.eProductType.Gold;
                        slot.ProductValue = amount;
                        // Items whose purchase type is the enum default show the price inside
                        // TEXT_IAP_BUY_FOR; other types show the raw price string.
                        slot.ProductPrice = (item.m_purchaseType != default(StoreManager.StoreItemType)) ? priceString : Language.Format("TEXT_IAP_BUY_FOR", priceString);
                        slot.StoreItem = item;
                        slot.PurchaseSuccessSprite = GoldPurchaseSuccessSprite;
                        slot.Initialise();
                        // Clones are activated explicitly, since the template ends up deactivated.
                        slot.gameObject.SetActive(true);
                    }
                }
            }
        }

        ProductTemplate.SetActive(false);
    }
}
