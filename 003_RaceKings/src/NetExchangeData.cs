/*
 * Packs the local player's name, active car and its nine upgrade values, session rating, scaled
 * lap predictions, avatar, rank, stage, car details, social id and team standing into a 27-slot
 * object array, and rebuilds a NetExchangeData from such an array. Serialise reads everything from
 * global managers and the active car. Deserialise mirrors it and depends on the same slot order,
 * so both must change together. Slot 0 holds a version that must equal VERSION exactly, otherwise
 * Deserialise logs and returns null.
 */
using UnityEngine;

public class NetExchangeData
{
    public string PlayerName;
    public string ActiveCarVariant;
    public int AvatarID;
    public CarUpgradeStatus CarUpgradeStatus;
    public float SessionRating;
    public float PredictedColdLapTime;
    public float PredictedHotLapTime;
    public float SessionEdge;
    public string CarManufacturerName;
    public string CarName;
    public string CarClass;
    public string CarVariantName;
    public int Rank;
    public int Stage;
    public string CarRarity;
    public string FBUserID;
    public string TeamName;
    public int TeamPosition;

    /// <summary>
    /// Written to slot 0 and compared for exact equality on read, so a peer using another slot
    /// layout is rejected instead of misread.
    /// </summary>
    private const int VERSION = 8;

    /// <summary>
    /// Strings start empty rather than null and a fresh CarUpgradeStatus is created, so Deserialise
    /// can parse straight into its fields; TeamName and CarRarity stay null until set.
    /// </summary>
    public NetExchangeData()
    {
        PlayerName = string.Empty;
        ActiveCarVariant = string.Empty;
        AvatarID = 0;
        CarUpgradeStatus = new CarUpgradeStatus();
        CarManufacturerName = string.Empty;
        CarName = string.Empty;
        CarClass = string.Empty;
        CarVariantName = string.Empty;
        FBUserID = string.Empty;
    }

    public override string ToString()
    {
        return string.Format("Version: {0}, PlayerName: {1}, ActiveCarVariant: {2}, AvatarId: {3}, CarUpgradeStatus: {4}", VERSION, PlayerName, ActiveCarVariant, AvatarID, CarUpgradeStatus);
    }

    /// <summary>
    /// Always returns true once the array has been built.
    /// </summary>
    public static bool Serialise(out object[] data)
    {
        PlayerProfile profile = ProfileManager.PlayerProfile;
        string userName = profile.PlayerName;
        // One profile rank yields two values, a level and a stage, which go to slots 21 and 22.
        int playerLevel = profile.Rank.RankToRaceKing();
        int playerStage = profile.Rank.StageToRaceKing();
        Car playerActiveCar = profile.GetActiveCar();
        string activeCarVariant = playerActiveCar.CarInstance.Item.CarVariantID;
        CarUpgradeStatus activeCarUpgradeStatus = playerActiveCar.CarInstance.Status.CarUpgradeStatus;
        int avatarType = profile.AvatarID;

        // These slot indices are the layout Deserialise reads back, index for index.
        data = new object[27];
        data[0] = VERSION;
        data[1] = userName ;
        data[2] = activeCarVariant ;
        data[3] = activeCarUpgradeStatus.PackFitted;
        data[4] = activeCarUpgradeStatus.PowerStage;
        data[5] = activeCarUpgradeStatus.PowerLevel;
        data[6] = activeCarUpgradeStatus.WeightStage;
        data[7] = activeCarUpgradeStatus.WeightLevel;
        data[8] = activeCarUpgradeStatus.HandlingStage;
        data[9] = activeCarUpgradeStatus.HandlingLevel;
        data[10] = activeCarUpgradeStatus.BrakingStage;
        data[11] = activeCarUpgradeStatus.BrakingLevel ;
        var sessionMgr = SimpleSingleton<SessionManager>.Instance;
        data[12] = sessionMgr.SessionRating;
        // Predicted times are scaled by the session's track and class skill before sending, so the
        // receiver gets final figures; e.g. a 60 s hot lap with skill 1.1 is sent as 66.
        data[13] = RaceInfo.PlayerPredictedCurrentPerfectTimes.ColdLap * sessionMgr.TrackAndClassSkill;
        data[14] = RaceInfo.PlayerPredictedCurrentPerfectTimes.HotLap * sessionMgr.TrackAndClassSkill;
        data[15] = sessionMgr.SessionEdge ;
        data[16] = avatarType;
        data[17] = playerActiveCar.CarInstance.Item.ModelData.ManufacturerName ;
        data[18] = playerActiveCar.CarInstance.Item.LongName ;
        data[19] = playerActiveCar.CarInstance.Item.ModelData.Class ;
        data[20] = playerActiveCar.CarInstance.Item.VariantName ;
        data[21] = playerLevel;
        data[22] = playerStage;
        data[23] = playerActiveCar.CarInstance.Item.Rarity ;
        // A null social id is sent as an empty string.
        data[24] = HutchSocial.Get.FBLocalUserID ?? string.Empty;
        data[25] = TeamManager.TeamName;
        data[26] = TeamManager.TeamGlobalRank;

        return true;
    }

    /// <summary>
    /// Expects at least 27 slots, each non-null except slot 24, since every slot is read with
    /// ToString. Numeric slots use TryParse, so an unparsable value leaves that field at 0 without
    /// any error.
    /// </summary>
    public static NetExchangeData Deserialise(object[] data)
    {
        int dataSize;
        // The version is compared via its text form, so either an int or a numeric string in slot
        // 0 parses.
        string dataTypeString = data[0].ToString();
        if (!int.TryParse(dataTypeString, out dataSize))
        {
            Debug.LogError("NetExchangeData.Deserialise() : could not parse version from: {0}", data[0].ToString());
            return null;
        }
        // If we were running multiple simultaneous versions the code here would want to expand on this idea...
        if (dataSize != VERSION)
        {
            Debug.LogError("NetExchangeData.Deserialise() : want version {0}, but got {1}", VERSION, dataSize);
            return null;
        }

        NetExchangeData returnData = new NetExchangeData();
        returnData.PlayerName = data[1].ToString();
        returnData.ActiveCarVariant = data[2].ToString();
        CarUpgradeStatus upgradeStatus = returnData.CarUpgradeStatus;
        int.TryParse ( data[3].ToString(), out upgradeStatus.PackFitted ) ;
        int.TryParse ( data[4].ToString(), out upgradeStatus.PowerStage ) ;
        int.TryParse ( data[5].ToString(), out upgradeStatus.PowerLevel ) ;
        int.TryParse ( data[6].ToString(), out upgradeStatus.WeightStage ) ;
        int.TryParse ( data[7].ToString(), out upgradeStatus.WeightLevel ) ;
        int.TryParse ( data[8].ToString(), out upgradeStatus.HandlingStage ) ;
        int.TryParse ( data[9].ToString(), out upgradeStatus.HandlingLevel ) ;
        int.TryParse ( data[10].ToString(), out upgradeStatus.BrakingStage ) ;
        int.TryParse ( data[11].ToString(), out upgradeStatus.BrakingLevel ) ;
        // Runs only after all nine upgrade values have been parsed.
        returnData.CarUpgradeStatus.Validate();
        float.TryParse ( data[12].ToString(), out returnData.SessionRating ) ;
        float.TryParse ( data[13].ToString(), out returnData.PredictedColdLapTime ) ;
        float.TryParse ( data[14].ToString(), out returnData.PredictedHotLapTime ) ;
        float.TryParse ( data[15].ToString(), out returnData.SessionEdge ) ;
        int.TryParse ( data[16].ToString(), out returnData.AvatarID ) ;
        returnData.CarManufacturerName = data[17].ToString();
        returnData.CarName = data[18].ToString();
        returnData.CarClass = data[19].ToString();
        returnData.CarVariantName = data[20].ToString();
        int.TryParse ( data[21].ToString(), out returnData.Rank ) ;
        int.TryParse ( data[22].ToString(), out returnData.Stage ) ;
        returnData.CarRarity = data[23].ToString();
        // Slot 24 alone is null-checked, and a null there stays null rather than becoming empty.
        returnData.FBUserID = data[24] == null ? null : data[24].ToString();
        returnData.TeamName = data[25].ToString();
        int.TryParse( data[26].ToString(), out returnData.TeamPosition ) ;
        return returnData;
    }
}
