/*
 * Lets a debug panel edit the player's pro pack token counts per manufacturer and car class, then
 * pushes the whole token list to the server as a log event. Button presses in RenderDebugPanel go
 * through ForceChangeTokenAmount, which clamps the count and raises the shared SendCommand flag.
 * At the end of the same GUI pass the flag triggers a single SendCommandProPackTokens call, which
 * turns the list into GSData. The server's reply is handed to ProfileManager.UpdateProPackTokens
 * and saved, so the profile ends up holding the server's copy of the tokens.
 */
using GameSparks.Core;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ProPackTokens
{
    public string Manufacturer;
    /// <summary>
    /// Maps a car class string to how many tokens this manufacturer holds for that class.
    /// </summary>
    public Dictionary<string, int> Classes = new Dictionary<string, int>();

    public ProPackTokens() { }

    /// <summary>
    /// A class with no entry counts as zero tokens rather than failing the lookup.
    /// </summary>
    public int GetTokenCountForClass(string classStr)
    {
        if (Classes.ContainsKey(classStr))
        {
            return Classes[classStr];
        }
        return 0; // assume 0
    }
}

[DebuggableClass(DebugPanelFlags.StaticOnly)]
public class ProPackTokensManager
{
    /// <summary>
    /// The class rows the debug panel draws for each manufacturer, in this order.
    /// </summary>
    static string[] CarClasses = { "C", "B", "A", "S" };
    /// <summary>
    /// Set by any token change during a GUI pass and cleared once that pass has sent the list, so
    /// several clicks in one pass produce one server call.
    /// </summary>
    static bool SendCommand = false;

    [DebugPanelManualGUI]
    static void RenderDebugPanel()
    {
        PlayerProfile pp = ProfileManager.PlayerProfile;
        List<ProPackTokens> tokens = pp.ProPacks;
        if (tokens == null || tokens.Count == 0)
        {
            GUILayout.Label("No Pro Pack Tokens!");
            return;
        }
        for (int tIdx = 0; tIdx < tokens.Count; tIdx++)
        {
            GUILayout.Label(tokens[tIdx].Manufacturer);
            foreach (string carClass in CarClasses)
            {
                GUILayout.BeginHorizontal();
                if (GUILayout.Button("-", GUILayout.Width(50f)))
                {
                    tokens[tIdx] = ForceChangeTokenAmount(tokens[tIdx], carClass, -1);
                }
                if (GUILayout.Button("--", GUILayout.Width(50f)))
                {
                    tokens[tIdx] = ForceChangeTokenAmount(tokens[tIdx], carClass, -5);
                }
                if (GUILayout.Button("<<", GUILayout.Width(50f)))
                {
                    // Subtracting int.MaxValue empties the class: with 3 tokens, 3 - 2147483647 =
                    // -2147483644, which the clamp in ForceChangeTokenAmount turns into 0.
                    tokens[tIdx] = ForceChangeTokenAmount(tokens[tIdx], carClass, -int.MaxValue);
                }
                GUILayout.Label(string.Format("{0}: {1}", carClass, tokens[tIdx].Classes[carClass]), GUILayout.Width(70f));
                if (GUILayout.Button("+", GUILayout.Width(50f)))
                {
                    tokens[tIdx] = ForceChangeTokenAmount(tokens[tIdx], carClass, 1);
                }
                if (GUILayout.Button("++", GUILayout.Width(50f)))
                {
                    tokens[tIdx] = ForceChangeTokenAmount(tokens[tIdx], carClass, 5);
                }
                GUILayout.EndHorizontal();
            }
            GUILayout.Space(20f);
        }
        // Sending after the loop means the server sees every change made in this pass at once.
        if (SendCommand)
        {
            SendCommandProPackTokens(tokens);
            SendCommand = false;
        }
    }

    /// <summary>
    /// Mutates the passed object in place and returns that same object, so the caller's
    /// reassignment into the list keeps the same reference. Counts never drop below zero: 3 tokens
    /// with a change of -5 gives Max(-2, 0) = 0.
    /// </summary>
    static ProPackTokens ForceChangeTokenAmount(ProPackTokens tokens, string key, int value)
    {
        tokens.Classes[key] = Mathf.Max(tokens.Classes[key] + value, 0);
        SendCommand = true;
        return tokens;
    }

    /// <summary>
    /// Serialises every manufacturer, not only the one changed, as an object with "Manufacturer"
    /// and a "Classes" map of class to count, all under the "proPacks" list.
    /// </summary>
    public static void SendCommandProPackTokens(List<ProPackTokens> tokens)
    {
        List<GSData> data = new List<GSData>();
        for (int ppIdx = 0; ppIdx < tokens.Count; ppIdx++)
        {
            GSData d = new GSData();
            ProPackTokens tok = tokens[ppIdx];
            GSData classes = new GSData();
            foreach (KeyValuePair<string, int> classData in tok.Classes)
            {
                classes.BaseData[classData.Key] = classData.Value;
            }
            d.BaseData["Manufacturer"] = tok.Manufacturer;
            d.BaseData["Classes"] = classes;
            data.Add(d);
        }
        var request = new GameSparks.Core.GSRequestData();
        request.AddObjectList("proPacks", data);
        SendCommandToServer(request);
    }

    /// <summary>
    /// The attributes other than "json" get fixed filler values; the token data travels only in
    /// "json".
    /// </summary>
    static void SendCommandToServer(GameSparks.Core.GSRequestData data)
    {
        string eventKey = "TesterAwesomeServerHacks";
        new GameSparks.Api.Requests.LogEventRequest()
            .SetEventKey(eventKey)
            .SetEventAttribute("action", "AddProPackTokens")
            .SetEventAttribute("intValue", 0)
            .SetEventAttribute("stringValue", string.Empty)
            .SetEventAttribute("json", data)
            .LogResponse(Topic.ServerCommunication, (response) =>
            {
                try
                {
                    GSData scriptData = null;

                    // An error response leaves scriptData null, so the profile is not touched.
                    if (!response.HasErrors)
                    {
                        scriptData = response.ScriptData;
                        if (scriptData == null)
                            Debug.LogError(Topic.ServerCommunication, "response.ScriptData is null but it shouldn't be, there is probably a problem with the server-side script");
                    }

                    if (scriptData != null)
                    {
                        // The profile's tokens are replaced with whatever the server returns, then
                        // saved.
                        ProfileManager.UpdateProPackTokens(scriptData);
                        ProfileManager.Save();
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError(Topic.Crashlytics, "{0}() threw exception: {1}", new object[] { eventKey, ex });
                }
            });
    }
}
