using System;
using System.Collections.Generic;
using GameSparks.Core;

// The debug command that lists the blueprint cars (CarInventoryItem).
public static partial class MongzsAwesomeServerHacks
{
    public static void GetBlueprintCars(Action<List<CarInventoryItem>> callback)
    {
        SendCommandToServer("GetBlueprintCars", callback: response =>
        {
            List<GSData> cars = response.HasErrors || response.ScriptData == null ? null : response.ScriptData.GetGSDataList("cars");
            callback(cars != null ? cars.ToObjectList<CarInventoryItem>() : new List<CarInventoryItem>());
        });
    }
}
