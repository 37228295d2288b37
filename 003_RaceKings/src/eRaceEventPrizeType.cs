using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using LitJson;
using System.Resources;

/// <summary>
/// The type of prize that can be won at the end of a race event.
/// </summary>
public enum eRaceEventPrizeType
{
	/// <summary>
	/// None is explicitly 0 and later members count up from it, so Blueprint is 9.
	/// </summary>
	None = 0,
	Cash,
	Gold,
	XP,
	Car,
	BronzeKeys,
	SilverKeys,
	GoldKeys,
	ProPack,
    Blueprint
}
