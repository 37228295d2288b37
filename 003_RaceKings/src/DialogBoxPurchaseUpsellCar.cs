/*
 * Upsell purchase dialog showing a car picture and a rarity icon; callers fetch the picture with
 * the static RequestSnapshot and then pass the texture to SetDetails.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DialogBoxPurchaseUpsellCar : DialogBox
{
    [SerializeField]
    [Header("Purchase Upsell Car")]
    private Image VariantSnapshot;

    [SerializeField]
    private Image Rarity;
    [SerializeField]
    private Sprite[] RarityIcons;

    public static void RequestSnapshot(
        string variantID,
        Action<bool, Texture2D> callback)
    {
        CarPhotoStudio.RequestSnapshot(
            CarPhotoStudio.eSnapshotSize.Medium,
            variantID,
            CarPhotoStudio.eRenderCameras.MyCarsCameraSetup,
            PhotoStudioFlags.FrontOfQueue,
            callback
        );
    }

    public void SetDetails(Texture2D carTexture, Car.Rarity rarity)
    {
        // RarityIcons is indexed by the rarity's numeric value, so its entries must follow the
        // enum order; the icon is set even when no texture is given.
        Rarity.sprite = RarityIcons[(int)rarity];
        if (carTexture == null)
        {
            return;
        }

        VariantSnapshot.sprite = Sprite.Create(
            carTexture,
            new Rect(0.0F, 0.0F, (float)carTexture.width, (float)carTexture.height),
            VariantSnapshot.rectTransform.pivot);
    }
}
