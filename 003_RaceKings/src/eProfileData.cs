[System.Flags]
public enum eProfileData
{
	None            = 0,
	Balance         = 1 << 0,
	OwnedCars       = 1 << 1,
	OwnedCarSlots   = 1 << 2,
	BankBoxKeys     = 1 << 3,
	BlueprintPieces = 1 << 4,
	ProPacks        = 1 << 5,
	Achievements    = 1 << 6,
	FreeBets        = 1 << 7,
	All             = Balance | OwnedCars | OwnedCarSlots | BankBoxKeys | BlueprintPieces | ProPacks | Achievements | FreeBets
}
