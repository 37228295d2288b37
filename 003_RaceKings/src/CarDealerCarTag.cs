using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Used to maintain formatting on each car tag display.
/// </summary>
public class CarDealerCarTag : MonoBehaviour {

    public Text CarName;        
    public Text CarClassText;
    public Image CarClassPanel;

    [SerializeField] private Text CarVariantText = null;
    [SerializeField] private Image ManufacturersIcon = null;
    [SerializeField] private RarityPanel RarityPanel = null;


    /// <summary>
    /// Clears text authored in the scene, so nothing stale shows before the first update.
    /// </summary>
    private void Awake() {

        if (this.CarName != null) {
            this.CarName.text = string.Empty;
        }               

        if (this.CarClassText != null) {
            this.CarClassText.text = string.Empty;            
        }

        if (this.CarVariantText != null) {
            this.CarVariantText.text = string.Empty;            
        }
    }


    /// <summary>Attempts to load and apply a sprite identified with the manufacturers key.</summary>
    /// <remarks>Logs an error if unable to load resource.</remarks>
    /// <param name="manufacturer">Key identifying the relevant sprite key/name in the project.</param>
    /// <returns>void</returns>
    public void UpdateManufacturersBadge(string manufacturer) {
        // The key is lowercased, so "Foo" loads "Manufacturers/Badges/foo_badge".
        string path = "Manufacturers/Badges/{0}_badge".Args(manufacturer.ToLower());
        Sprite sprite = Resources.Load<Sprite>(path);
        // When the sprite is missing, the current icon is left unchanged.
        if (sprite == null) {
            Debug.LogError(string.Format("Failed to load Sprite resource {0}", path.Quote()));
        } else {
            ManufacturersIcon.sprite = sprite;
        }
    }


    /// <summary>
    /// Updates the car variant text to display the specified rarity and name.
    /// </summary>
    public void SetRarityAndVariantName(Car.Rarity rarity, string variantNameLoctag = null) {

        // Without a loc tag the variant text is left as it was. The rarity panel below is always
        // updated.
        if (CarVariantText != null && variantNameLoctag != null) {

            var color = Colours.GetRarityColour(rarity);
            string rarityString = Language.Get("TEXT_RARITY_" + rarity.ToString().ToUpper());
            string raritySection = rarityString.ToUpper().RichText(color);

            string variantName = Language.Get(variantNameLoctag);
            string varientDetailsString = string.Format("{0}  {1}", raritySection, variantName);
            CarVariantText.text = varientDetailsString;
        }

        this.RarityPanel.SetRating(rarity.ToString());
    }


    public void SetRarityAndVariantName(string rarity, string variantNameLoctag = null) {
        Car.Rarity tmpVal;
        // The parse result is ignored, so an unparsable string still goes on with whatever value
        // the out parameter holds.
        EnumUtils.TryParse<Car.Rarity>(rarity, out tmpVal);
        SetRarityAndVariantName(tmpVal, variantNameLoctag);
    }
}
