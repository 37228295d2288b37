/*
 * Shows a car blueprint prize. Init sets the name and rarity icon, stores the variant and the
 * required piece count, and requests a small car snapshot whose callback fills the car image
 * later. Update rebuilds the owned/required text every frame from the player profile, using the
 * format fetched in Init, so Init must run before the first Update.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventTileBlueprint : MonoBehaviour
{
	[SerializeField]
	private Image Car;
	[SerializeField]
	private Image Rarity;
	[SerializeField]
	private Text Count;
	[SerializeField]
	private Text Name;

	private int BlueprintPiecesRequired;
	private string BlueprintText;
	private string CarVariant;

	public void Init(PrizeBandPrize prize)
	{
		CarVariant = prize.PrizeValue;
		BlueprintPiecesRequired = prize.BlueprintPiecesRequired;
		Name.text = prize.LocalisedManufacturer + " " + prize.LocalisedCarName;
		
		// The rarity enum value indexes the icon array directly, so the icon order must match the
		// enum order.
		Rarity.sprite = RankAssets.Instance.RarityIcons[(int)prize.PrizeRarity];

		BlueprintText = Language.Get("TEXT_NUM_BLUEPRINTS_OWNED");
		CarPhotoStudio.RequestSnapshot(CarPhotoStudio.eSnapshotSize.Small, CarVariant, CarPhotoStudio.eRenderCameras.MyCarsCameraSetup, delegate(bool success, Texture2D texture)
		{
			// The snapshot can arrive after the tile has been destroyed, and Unity's null check on
			// the Image reports that case.
			if (Car != null)
			{
				if (success)
				{
					Car.color = Color.white;
                    Car.sprite = Sprite.Create(texture, new Rect(0,0,texture.width,texture.height), Car.rectTransform.pivot);

		            // Sizes the image relative to the small render width; e.g. with
		            // SmallRenderSize.x of 600 the scale is 0.5, so a 600x400 texture becomes
		            // 300x200.
		            float scale = 300.0f / CarPhotoStudio.SmallRenderSize.x;		
		            Car.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, texture.width * scale);
		            Car.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, texture.height * scale);  
                }
				else
				{
					Car.enabled = false;
					Debug.LogWarning(Topic.UI, "Failed to get snapshot of variant {0} for event tile blueprint", CarVariant);
				}
			}
			else
			{
				Debug.LogWarning("Skipping car blueprint as event tile has been destroyed");
			}
		});
	}

	void Update()
	{
		// Stays 0 when the profile has no entry for this variant; e.g. 3 of 10 pieces puts "3/10"
		// into the localised text.
		int currentBlueprints = 0;
		CarBlueprintData playerData = ProfileManager.PlayerProfile.BlueprintPieces.Find(x => x.CarVariant.CarVariantID == CarVariant);
		if (playerData != null)
		{
			currentBlueprints = playerData.Pieces;
		}
		Count.text = string.Format(BlueprintText, string.Format("{0}/{1}", currentBlueprints, BlueprintPiecesRequired));
	}
}
