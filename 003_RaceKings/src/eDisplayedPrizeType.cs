/// <summary>
/// The prize shown on a race event's tile
/// </summary>
public enum eDisplayedPrizeType
{
	None,
	SmallCash,
	MediumCash,
	LargeCash,
	HugeCash,
	SmallGold,
	MediumGold,
	LargeGold,
	HugeGold,
	BronzeKey,
	SilverKey,
	GoldKey,
	AllKeys,
	Blueprint,
	ProPack,
	Special
}
