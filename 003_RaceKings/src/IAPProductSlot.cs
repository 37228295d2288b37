/*
 * Shows one purchasable gold or cash pack in the store grid and buys it when its button is
 * pressed. The owning screen fills the public fields and calls Initialise, which formats the
 * amount and price and picks an icon by sibling position. Update polls IAPManager each frame for a
 * live offer. It shows or hides the offer price, percent and expiry widgets and refreshes the
 * amount when an offer appears or ends. Video-ad items check the advert rate limit first, with the
 * buy button disabled until Update re-enables it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This is a template for a product slot which you can assign to a layout group
/// </summary>
public class IAPProductSlot : MonoBehaviour
{
    public enum eProductType
    {
        Template,
        Cash,
        Gold,
    }

    [SerializeField]
    private Image Graphic;
    [SerializeField]
    private Text ProductValueText;
    [SerializeField]
    private Button BuyButton;
    [SerializeField]
    private Text BuyText; 
    [SerializeField]
    private Sprite[] CashSprites = null;
    [SerializeField]
    private Sprite[] GoldSprites = null;
    [SerializeField]
    private Text OfferValue;
    [SerializeField]
    private Text OfferPercent;
    [SerializeField]
    private Image OfferExpiry;
    [SerializeField]
    private Text ExpiryText;
    [SerializeField]
    private Text ExpiryTimer;

    /// <summary>
    /// Set by the owning screen before Initialise. Update rewrites ProductValue from the store when
    /// an offer starts or ends.
    /// </summary>
    [HideInInspector]
    public eProductType ProductType;
    [HideInInspector]
    public int ProductValue;
    [HideInInspector]
    public string ProductPrice;
    [HideInInspector]
    public StoreManager.StoreItem StoreItem;

    // These sprites belong to the parent UI screen, and are not initialised at construction,
    // so we cannot just init them here and we need an external setter - ugh.
    [HideInInspector]
    public Sprite PurchaseSuccessSprite;

    /// <summary>
    /// default(DateTime) means no re-enable is pending; otherwise Update turns the buy button back
    /// on at this UTC time.
    /// </summary>
    private DateTime EnableBuyButtonAt;

    /// <summary>
    /// Sibling 3 gives offset 2, the third sprite. Larger offsets use the last sprite, and sibling
    /// 0 uses the first. Template slots are left untouched.
    /// </summary>
    public void Initialise()
    {
        // The skybox is the 0th - not included in these objects so addressing listitem offsets by 1
        int itemOffset = transform.GetSiblingIndex() - 1;

        switch (ProductType)
        {
            case eProductType.Cash:
                {
                    ProductValueText.text = Currency.ScaleSoft(ProductValue);
                    BuyText.text = ProductPrice;
                    if (CashSprites.Length > 0)
                    {
                        int spriteIndex = Mathf.Clamp(itemOffset, 0, CashSprites.Length - 1);
                        Graphic.sprite = CashSprites[spriteIndex];
                    }
                }
                break;
            case eProductType.Gold:
                {
                    ProductValueText.text = Currency.ScaleHard(ProductValue);
                    BuyText.text = ProductPrice;
                    if (GoldSprites.Length > 0)
                    {
                        int spriteIndex = Mathf.Clamp(itemOffset, 0, GoldSprites.Length - 1);
                        Graphic.sprite = GoldSprites[spriteIndex];
                    }
                }
                break;
        }
    }

    public void UI_PurchaseItem()
    {
        AudioManager.PlaySfx(SFX.UI.Select);

        // Video-ad items pass the rate check first; all others are bought directly.
        if (StoreItem.m_purchaseType == StoreManager.StoreItemType.IncentivisedVideoAd)
        {
            StartCoroutine(WatchVideoCoroutine());
        }
        else 
        {
            StoreManager.Get.PurchaseItem(StoreItem, PurchaseSuccessSprite);
        }
    }

    private System.Collections.IEnumerator WatchVideoCoroutine()
    {
        BuyButton.interactable = false; // Re-enabled in update via timer

        var result = new WrappedValue<bool>();
        var reset = new WrappedValue<float>();
        // AdvertRateCheck fills result with whether an ad may run and reset with a wait in
        // seconds.
        yield return AdsManager.AdvertRateCheck(result, reset);

        if (!result)
        {
            Debug.LogWarning("Disabling watch video button for {0}s", reset);
            GenericDialogBoxes.ShowAdvertsUnavailable();
            // For example, a reset of 30 keeps the button disabled for 30 s until Update
            // re-enables it.
            EnableBuyButtonAt = DateTime.UtcNow + TimeSpan.FromSeconds(reset); // Re-enable button after reset timer

            yield break;
        }

        StoreManager.Get.PurchaseItem(StoreItem, PurchaseSuccessSprite);
        // After the purchase call, the button comes back one second later.
        EnableBuyButtonAt = DateTime.UtcNow + TimeSpan.FromSeconds(1);
    }
    
    private void Update()
    {
        int offerPrice = -1;
        int offerPercent = -1;
        string expiryTime = null;
        if (HutchSingleton<IAPManager>.Get.GetIAPOfferIfActive(StoreItem.m_sIAPProductId, out offerPrice, out offerPercent, out expiryTime))
        {
            // Offer texts are set only when the widgets go from hidden to shown. The expiry timer
            // below updates each frame.
            if (!OfferValue.gameObject.activeInHierarchy)
            {
                OfferValue.gameObject.SetActive(true);
                OfferPercent.gameObject.SetActive(true);
                OfferValue.text = ProductType == eProductType.Cash ? Currency.ScaleSoft(offerPrice) : Currency.ScaleHard(offerPrice);
                OfferPercent.text = Language.Format("TEXT_IAP_OFFER_PERCENT", offerPercent.ToString());

                // Update product value text to crossout original value
                string unused = null;
                // The out argument writes the public ProductValue field directly.
                StoreManager.Get.GetItemReward(StoreItem, out unused, out ProductValue);
                switch (ProductType)
                {
                    case eProductType.Cash: ProductValueText.text = Currency.ScaleSoft(ProductValue); break;
                    case eProductType.Gold: ProductValueText.text = Currency.ScaleHard(ProductValue); break;
                }
            }

            if (!string.IsNullOrEmpty(expiryTime))
            {
                OfferExpiry.gameObject.SetActive(true);
                ExpiryText.text = Language.Format("TEXT_IAP_OFFER_EXPIRY");
                ExpiryTimer.text = expiryTime;
            }
            else
            {
                OfferExpiry.gameObject.SetActive(false);
            }
        }
        else
        {
            // If we were showing an offer before, revert back
            if (OfferValue.gameObject.activeInHierarchy)
            {
                OfferValue.gameObject.SetActive(false);
                OfferPercent.gameObject.SetActive(false);
                OfferExpiry.gameObject.SetActive(false);

                // Reset the product value text back to original value
                string unused = null;
                StoreManager.Get.GetItemReward(StoreItem, out unused, out ProductValue);
                switch (ProductType)
                {
                    case eProductType.Cash: ProductValueText.text = Currency.ScaleSoft(ProductValue); break;
                    case eProductType.Gold: ProductValueText.text = Currency.ScaleHard(ProductValue); break;
                }
            }
        }

        // Re-enable buy button for watching video if we have passed its time
        if (EnableBuyButtonAt != default(DateTime) && DateTime.UtcNow >= EnableBuyButtonAt)
        {
            BuyButton.interactable = true;
            EnableBuyButtonAt = default(DateTime);
        }
    }

}
