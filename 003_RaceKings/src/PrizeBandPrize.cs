using GameSparks.Core;

/// <summary>
/// One prize in a prize band: its type and value, and for car and blueprint prizes the car's details
/// </summary>
public class PrizeBandPrize
{
	public string PrizeType = string.Empty;
	public string PrizeValue = string.Empty;
	public string PrizeClass = string.Empty;
	public int PrizeRarity;
	public int BlueprintPiecesRequired;
	public int BlueprintOrProPackCount;
	public string LocalisedManufacturer = string.Empty;
	public string LocalisedCarName = string.Empty;

	// PrizeType parsed; None until then (prizes mapped straight from server data are parsed by their users)
	public eRaceEventPrizeType PrizeTypeEnum;

	public void Extract(GSData data)
	{
		PrizeType = data.GetString("PrizeType") ?? string.Empty;
		EnumUtils.TryParse(PrizeType, out PrizeTypeEnum);
		PrizeValue = data.GetString("PrizeValue") ?? string.Empty;
		PrizeClass = data.GetString("PrizeClass") ?? string.Empty;
		PrizeRarity = data.GetInt("PrizeRarity") ?? 0;
		BlueprintPiecesRequired = data.GetInt("BlueprintPiecesRequired") ?? 0;
		BlueprintOrProPackCount = data.GetInt("BlueprintOrProPackCount") ?? 0;
		LocalisedManufacturer = data.GetString("LocalisedManufacturer") ?? string.Empty;
		LocalisedCarName = data.GetString("LocalisedCarName") ?? string.Empty;
	}
}
