/*
 * Describes one car variant for the inventory: identifiers, pool and blueprint settings, value and
 * dealer settings, with display names resolved through its ModelData. Short and long names fall
 * back from an optional override to ModelData and then to an empty string. FullName localises them
 * together with the manufacturer and variant. IsValid checks identifiers for spaces, and
 * IsEquivalentTo compares the stored settings field by field.
 */
using LitJson;
using System;
using System.Linq;

[TabularData]
public class CarInventoryItem
{
    #region Serialised (Do not rename these fields!)
	public string CarVariantID;

	/// <summary>
	/// ModelData is read from JSON but not written back, and it is kept out of tabular data.
	/// </summary>
	[JsonIgnore(JsonIgnoreWhen.Serializing)]
    [TabularIgnore]
	public CarInventoryModel ModelData; 

	public bool InCarPool = false;
	public bool IsAStarterCar = false;
	public bool CanBeEarnedViaBlueprint = false;
	public int BlueprintPiecesRequired = 0;
	public float UpgradeCostMultiplier = 1.0f;

	[TabularIncludeChildren]
	public CarValue Value;

	[TabularIncludeChildren]
	public CarDealerSettings DealerSettings;
	
	public string Model = string.Empty;
	public string VariantName = string.Empty;
    
    public string Rarity = Car.Rarity.Common.ToString();

    /// <summary>
    /// Private but serialised; an empty override is stored as null, so the getters fall back to
    /// ModelData.
    /// </summary>
    [UnityEngine.SerializeField]
    private string OverrideShortName;
    [UnityEngine.SerializeField]
    private string OverrideLongName;
    #endregion

    #region Public properties

	public string ShortName
	{
		// The override wins, then ModelData, then an empty string when ModelData is null.
		get { return OverrideShortName ?? (ModelData == null ? string.Empty : ModelData.ShortName); }
        set { OverrideShortName = !string.IsNullOrEmpty(value) ? value : null; }
	}

	public string LongName
	{
		get { return OverrideLongName ?? (ModelData == null ? string.Empty : ModelData.LongName); }
		set { OverrideLongName = !string.IsNullOrEmpty(value) ? value : null; }
	}

	[JsonIgnore]
	public string FullName
	{
		// The variant appears in parentheses only when VariantName is set, giving "{maker} {long
		// name} ({variant})", and an empty variant drops that part; each part goes through
		// Language.Get first.
		get { return string.Format(!string.IsNullOrEmpty(VariantName) ? "{0} {1} ({2})" : "{0} {1}", Language.Get((ModelData == null) ? string.Empty : ModelData.ManufacturerName), Language.Get(LongName), Language.Get(VariantName)); }
	}

	#endregion


    #region Ctor
    /// <summary>
    /// Value and DealerSettings are created here, and IsEquivalentTo reads both without null
    /// checks.
    /// </summary>
    public CarInventoryItem() 
	{
        Value = new CarValue();
		DealerSettings = new CarDealerSettings();
    }
    #endregion


    #region Public Methods
	
    public bool IsValid()
	{
		bool isValid = true;

		// Any of these identifiers containing a space makes the item invalid; the override names
		// count only when they are set.
		isValid &= CarVariantID.Contains(" ") == false;

		isValid &= Model.Contains(" ") == false;
		isValid &= OverrideShortName == null || OverrideShortName.Contains(" ") == false;
		isValid &= OverrideLongName == null || OverrideLongName.Contains(" ") == false;
		isValid &= VariantName.Contains(" ") == false;

		isValid &= Rarity.Contains(" ") == false;

		return isValid;
	}

	public bool IsEquivalentTo(CarInventoryItem other)
	{
		bool isEquivalent = true;

		// Null and empty strings compare equal, and every check runs because &= does not
		// short-circuit.
		isEquivalent &= (CarVariantID ?? string.Empty) == (other.CarVariantID ?? string.Empty);

		isEquivalent &= (Model ?? string.Empty) == (other.Model ?? string.Empty);
		isEquivalent &= (OverrideShortName ?? string.Empty) == (other.OverrideShortName ?? string.Empty);
		isEquivalent &= (OverrideLongName ?? string.Empty) == (other.OverrideLongName ?? string.Empty);
		isEquivalent &= (VariantName ?? string.Empty) == (other.VariantName ?? string.Empty);

		isEquivalent &= (Rarity ?? string.Empty) == (other.Rarity ?? string.Empty);

		isEquivalent &= InCarPool == other.InCarPool;
		isEquivalent &= IsAStarterCar == other.IsAStarterCar;
		isEquivalent &= CanBeEarnedViaBlueprint == other.CanBeEarnedViaBlueprint;
		isEquivalent &= BlueprintPiecesRequired == other.BlueprintPiecesRequired;
		// Floats within 0.0001 of each other match, so 1.0 and 1.00005 are equivalent.
		isEquivalent &= Math.Abs(UpgradeCostMultiplier - other.UpgradeCostMultiplier) < 0.0001f;

		// Of Value only Hard is compared, and ModelData is not compared at all.
		isEquivalent &= Value.Hard == other.Value.Hard;

		isEquivalent &= DealerSettings.HasDealerExpiryTime == other.DealerSettings.HasDealerExpiryTime;
		isEquivalent &= DealerSettings.DealerTimeToRefresh == other.DealerSettings.DealerTimeToRefresh;
		isEquivalent &= DealerSettings.DealerPurchaseTime == other.DealerSettings.DealerPurchaseTime;
		isEquivalent &= DealerSettings.CarDealerExpiryTime == other.DealerSettings.CarDealerExpiryTime;

		return isEquivalent;
	}

	public string BaseClass()
    {
        return ModelData.Class;
    }



	/// <summary>
	/// DealerSettings is printed as "(null)" when it is missing.
	/// </summary>
	public override string ToString()
	{
		return string.Format("CarVariantID: {0}, Model: {1}, Rarity: {2}, InCarPool: {3}, Cost: {4}, ModelData: {5}, DealerSettings: {6}",
			CarVariantID, Model, Rarity, InCarPool, Value, ModelData, DealerSettings == null ? "(null)" : DealerSettings.ToString());
	}

    #endregion
}
