using System;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using LitJson;

// Debug commands that change the player's data on the server (also sent as DevsAwesomeServerHacks / TesterAwesomeServerHacks).
// GetBlueprintCars is in MongzsAwesomeServerHacks.Blueprints.cs.
public static partial class MongzsAwesomeServerHacks
{
    public const string EventKey = "MongzsAwesomeServerHacks";

    public static void SendCommandToServer(string action, int intValue = 0, string stringValue = "", GSRequestData json = null, Action<LogEventResponse> callback = null)
    {
        new LogEventRequest().SetEventKey(EventKey)
            .SetEventAttribute("action", action)
            .SetEventAttribute("intValue", intValue)
            .SetEventAttribute("stringValue", stringValue ?? string.Empty)
            .SetEventAttribute("json", json ?? new GSRequestData())
            .Send(response =>
            {
                if (response.HasErrors)
                {
                    Debug.LogError(Topic.ServerCommunication, "{0} {1} failed: {2}", EventKey, action, response.Errors.JSON);
                }
                if (callback != null)
                {
                    callback(response);
                }
            });
    }

    public static void ResetHourlyBonus()
    {
        SendCommandToServer("ResetHourlyBonus");
    }

    public static void AdjustLevel(int level)
    {
        SendCommandToServer("AdjustLevel", level);
    }

    public static void AdjustXP(int xp)
    {
        SendCommandToServer("AdjustXP", xp);
    }

    public static void SetPlayerRank(int rank, Action<LogEventResponse> callback)
    {
        SendCommandToServer("SetPlayerRank", rank, callback: callback);
    }

    public static void SetPlayerStage(int stage, Action<LogEventResponse> callback)
    {
        SendCommandToServer("SetPlayerStage", stage, callback: callback);
    }

    public static void ResetPlayerObjectiveData(PlayerRank rank, Action<LogEventResponse> callback)
    {
        SendCommandToServer("ResetPlayerObjectiveData", rank.Rank, rank.Stage.ToString(), callback: callback);
    }

    public static void SetPlayerObjectiveData(PlayerRank rank, Action<LogEventResponse> callback)
    {
        SendCommandToServer("SetPlayerObjectiveData", rank.Rank, rank.Stage.ToString(), new GSRequestData(JsonMapper.ToJson(rank)), callback);
    }

    public static void SetCarDurability(string variantId, int durability, Action<LogEventResponse> callback)
    {
        SendCommandToServer("SetCarDurability", durability, variantId, callback: callback);
    }

    public static void SetCarTimer(string variantId, string timer, int value, Action<LogEventResponse> callback)
    {
        var json = new GSRequestData();
        json.AddString("timer", timer);
        SendCommandToServer("SetCarTimer", value, variantId, json, callback);
    }

    public static void SetBlueprintPieces(string variantId, int pieces)
    {
        SendCommandToServer("SetBlueprintPieces", pieces, variantId);
    }

    public static void SetPlayerSkill(string track, string carClass, float skill, Action callback)
    {
        var json = new GSRequestData();
        json.AddString("track", track);
        json.AddString("carClass", carClass);
        json.AddNumber("skill", skill);
        SendCommandToServer("SetPlayerSkill", 0, string.Empty, json, response =>
        {
            if (callback != null)
            {
                callback();
            }
        });
    }

    public static void AddVariantToGarage(string variantId)
    {
        SendCommandToServer("AddVariantToGarage", 0, variantId);
    }
}
