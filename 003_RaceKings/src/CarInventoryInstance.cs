/*
 * Pairs a car definition with its per-car status and timers, plus a car id and server slot index,
 * as serialised data whose field names must stay fixed.
 */
using LitJson;
using GameSparks.Core;
using UnityEngine;


[DebuggableClass(DebugPanelFlags.None)]
public class CarInventoryInstance 
{
    #region Serialised (Do not rename fields)
    public CarInventoryItem Item;

    [ DebugView ]
    public CarStatus Status;
    [ DebugView ]
    public CarTimers Timers;

    public int CarID;
    public int ServerSlotIndex;
    #endregion


    #region Ctor
    public CarInventoryInstance()
    {
        Item = new CarInventoryItem();
        Status = new CarStatus();
        Timers = new CarTimers();
    }

    /// <summary>
    /// This constructor sets Status.CarUpgradeStatus explicitly, which the parameterless one does
    /// not do.
    /// </summary>
    public CarInventoryInstance(CarInventoryItem item)
    {
        Item = item;
        Status = new CarStatus();
        Status.CarUpgradeStatus = new CarUpgradeStatus();
        Timers = new CarTimers();
    }
    #endregion
}
