/*
 * Holds one bank box prize as sent in the prize object of an open-box reply. BankBoxManager parses
 * its PrizeType string into the flag enum below to decide which profile data to resync.
 */
using System;

public class BankBoxPrize
{
    public string BoxType;
    public string PrizeType;
    public string PrizeValue;
    public string PrizeValue2;
    public string PrizeValue3;
    public string PrizeValue4;
    public string PrizeValue5;
    public bool PrizeValue6;
    public int PrizeExpiry;
    public int Weight;

	public enum eBoxType
	{
		Bronze = 0,
		Silver = 1,
		Gold = 2,
	}

	/// <summary>
	/// Bit values: Cash 1, Gold 2, BlueprintPiece 16, ProPack 256.
	/// </summary>
	[Flags]
	public enum ePrizeType
	{
		None				= 0,
		Cash				= 1 << 0,
		Gold				= 1 << 1,
		BlueprintPiece		= 1 << 4,
		ProPack				= 1 << 8
	}

	public BankBoxPrize()
    {
		// Nothing to do here...
	}

    public override string ToString()
    {
        return string.Format("BankBoxPrize: (BoxType: {0}, PrizeType: {1}, PrizeValues: {2} {3} {4} {5} {6} {7}, PrizeExpiry: {8}, Weight: {9})", BoxType, PrizeType, PrizeValue, PrizeValue2, PrizeValue3, PrizeValue4, PrizeValue5, PrizeValue6, PrizeExpiry, Weight);
    }
}
