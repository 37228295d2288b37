using System;
using System.Collections;
using GameSparks.Core;
using UnityEngine;
using Object = UnityEngine.Object;

// NetworkManager's data exchange, GSRT session listener and dialogs.
public static partial class NetworkManager
{
    private static NetworkDataExchanger DataExchanger;
    private static NetworkGSSessionListener SessionListener;

    static partial void CreateRaceLink()
    {
        DataExchanger = Root.AddComponent<NetworkDataExchanger>();
        SessionListener = new NetworkGSSessionListener
        {
            DataExchanger = DataExchanger,
            ClockSynchroniser = ClockSynchroniser,
            RaceController = RaceController,
            Betting = Betting,
            ReadyCallback = Matchmaker.OnReady,
        };
        Matchmaker.SessionListener = SessionListener;
    }

    static partial void DestroyRaceLink()
    {
        DataExchanger = null;
        SessionListener = null;
    }

    static partial void ExchangeData(GenericStatus status, ref IEnumerator exchange)
    {
        exchange = AreWeHost() ? DataExchanger.ExchangeDataCoroutine(status) : DataExchanger.WaitForClientDataExchangeCoroutine(status);
    }

    static partial void IsDataExchanged(ref bool exchanged)
    {
        exchanged = DataExchanger != null && DataExchanger.ReadyToStartRace();
    }

    static partial void ListenToRaceProxy()
    {
        foreach (NetProxy proxy in Object.FindObjectsOfType<NetProxy>())
        {
            if (!proxy.Sender)
            {
                SessionListener.Proxy = proxy;
            }
        }
    }

    public static NetExchangeData GetExchangeData()
    {
        return DataExchanger != null ? DataExchanger.GetExchangeData() : null;
    }

    public static void DisplayDidNotReachRaceDialog()
    {
        GenericDialogBoxes.ShowGenericServerTimeout();
    }

    public static void RemoveFindingScreen()
    {
        ScreenManager.RemoveScreen<MatchmakingScreen>(true);
    }

    public static void GSReconnectCatchExceptions()
    {
        try
        {
            GS.Reconnect();
        }
        catch (Exception e)
        {
            Debug.LogException(Topic.GameSparks, e, "GS.Reconnect() threw");
        }
    }
}
