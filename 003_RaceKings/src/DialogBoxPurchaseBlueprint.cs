/*
 * Purchase dialog that shows a car variant's name at once and its picture when an asynchronous
 * snapshot request completes.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogBoxPurchaseBlueprint: DialogBox
{
    [Header("DialogBoxPurchaseBlueprint")]
    [SerializeField]
    private Image VariantSnapshot;
    [SerializeField]
    private Text VariantName;

    public void SetVariant(string variantID, string fullName)
    {
        VariantName.text = fullName;

        CarPhotoStudio.RequestSnapshot(
            CarPhotoStudio.eSnapshotSize.Medium,
            variantID,
            CarPhotoStudio.eRenderCameras.MyCarsCameraSetup,
            PhotoStudioFlags.FrontOfQueue,
            delegate(bool success, Texture2D snapshot)
            {
                // This uses Unity's destroyed-object check, so a dialog closed before the snapshot
                // arrives is left alone; failed or empty results also keep the current sprite.
                if (this == null)
                {
                    return;
                }
                if (!success)
                {
                    return;
                }
                if (snapshot == null)
                {
                    return;
                }

                // The sprite spans the whole texture and uses the Image's own pivot.
                VariantSnapshot.sprite = Sprite.Create(
                    snapshot,
                    new Rect(0.0F, 0.0F, (float)snapshot.width, (float)snapshot.height),
                    VariantSnapshot.rectTransform.pivot);

            }
        );
    }
}
