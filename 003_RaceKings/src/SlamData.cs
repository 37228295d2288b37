/*
 * Turns a GameSparks GSData tournament payload into a tree of serializable objects. SlamData holds
 * RoundData entries, each RoundData holds MatchData entries, and each MatchData refers to
 * Contender objects. Each class's Extract reads its own keys, creates its children and calls their
 * Extract, folding the boolean results so that a failed child makes its parent return false. The
 * failed child is still added to the list, so the tree can be partly filled. The XmlElement
 * attributes let the same objects be written as XML, and round numbers are 1-based wherever they
 * are used to index Rounds.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;

[System.Serializable]
public class SlamData
{
	[XmlElement ("AccessToken")] public string AccessToken;
	[XmlElement ("SlamHost")] public string Host;
	[XmlElement ("SlamPort")] public int Port;
	[XmlElement ("ServerID")] public string ServerID;
    [XmlElement("OpponentID")] public string OpponentID;

	[XmlElement ("Rounds")] public List<RoundData> Rounds;
	[XmlElement ("Participants")] public List<Contender> Participants;
    [XmlElement ("PeerID")] public int PeerID;
    [XmlElement ("ParticipantsCount")] public int ParticipantsCount;
	[XmlElement ("CurrentRoundNum")] public int CurrentRoundNum;
    [XmlElement ("FinalRoundNum")] public int FinalRoundNum;

	/// <summary>
	/// Both round counters start at 1, so round lookups on fresh data point at list index 0 rather
	/// than -1.
	/// </summary>
	public SlamData ()
	{
        Participants = new List<Contender> ();
		Rounds = new List<RoundData> ();

        CurrentRoundNum = 1;
        FinalRoundNum = 1;
	}

	/// <summary>
	/// Returns false at once when the data, slamId, slamData or a non-empty Rounds list is missing.
	/// Rounds is appended to, not cleared, so each call adds its rounds after any that are already
	/// there.
	/// </summary>
	public bool Extract (GSData data)
	{
        bool res = true;

        //entity failsafe
        if (data == null)
        {
            Debug.LogError(Topic.Slam, "The data object is null, so nothing can be extracted!");
            return false;
        }

        //BASIC
        if (!data.ContainsKey("slamId"))
        {
            Debug.LogError(Topic.Slam, "Couldn't find \"slamId\" key in extraction data");
            return false;
        }
        // A slamId key whose value is null becomes an empty string.
        ServerID = data.GetString("slamId") != null ? data.GetString("slamId") : string.Empty;

        //SLAM DATA
        if (!data.ContainsKey("slamData"))
        {
            Debug.LogError(Topic.Slam, "Couldn't find \"slamData\" key in extraction data");
            return false;
        }
        GSData slamData = data.GetGSData("slamData");
        if (slamData == null)
        {
            Debug.LogError(Topic.Slam, "\"slamData\" is null in extraction data");
            return false;
        }

        //RESOLVE ROUNDS DATA
        List<GSData> resolvedRounds = slamData.GetGSDataList("Rounds");
        if(resolvedRounds == null || resolvedRounds.Count == 0)
        {
            Debug.LogError(Topic.Slam, "Couldn't find \"Rounds\" in extraction data");
            return false;
        }

        for (int i = 0; i < resolvedRounds.Count; ++i)
        {
            RoundData roundData = new RoundData();
            // Because && short-circuits, once one round fails, Extract is no longer called for
            // later rounds, and those RoundData objects are added empty.
            res = res && roundData.Extract(resolvedRounds[i]);
            Rounds.Add(roundData);
        }

        // A missing CurrentRound or FinalRound falls back to 1, and a missing ParticipantsCount
        // falls back to 0.
        CurrentRoundNum = slamData.GetInt("CurrentRound") == null ? 1 : (int)slamData.GetInt("CurrentRound");
        FinalRoundNum = slamData.GetInt("FinalRound") == null ? 1 : (int)slamData.GetInt("FinalRound");
        ParticipantsCount = slamData.GetInt("ParticipantsCount") == null ? 0 : (int)slamData.GetInt("ParticipantsCount");

        return res;
	}

	//if the player needs to go, we can figure it out with this
	public string GetLatestMatchID ()
	{
        // CurrentRoundNum is 1-based, so a value of 2 reads Rounds[1]; Rounds must hold at least
        // CurrentRoundNum entries or the indexer throws.
        RoundData curRoundData = Rounds[CurrentRoundNum-1];
        // Only matches with both contenders set count. The first one with the local player's
        // UserID on either side stores the other side's GSID in OpponentID and returns its
        // MatchID; with no such match the result is "INVALID".
        foreach (MatchData match in curRoundData.Matches)
        {
            if (match.Contender1 != null && match.Contender2 != null && match.Contender1.GSID == ProfileManager.PlayerProfile.UserID)
            {
                OpponentID = match.Contender2.GSID;
            }
            else if (match.Contender1 != null && match.Contender2 != null && match.Contender2.GSID == ProfileManager.PlayerProfile.UserID)
            {
                OpponentID = match.Contender1.GSID;
            }
            if (match.Contender1 != null && match.Contender2 != null)
            {
                if (match.Contender1.GSID == ProfileManager.PlayerProfile.UserID || match.Contender2.GSID == ProfileManager.PlayerProfile.UserID)
                {
                    return match.MatchID;
                }
            }
        }
		
		return "INVALID";
	}

    public List<MatchData> GetMatchesForRound (int round)
    {
        // Only the upper bound is checked: with 2 rounds, asking for round 3 gives null, while
        // round 2 gives Rounds[1].
        if (round > Rounds.Count)
        {
            return null;
        }

        return Rounds [round - 1].Matches;
    }
	
	public RoundData GetRound (int round)
	{
        // Same 1-based lookup as GetMatchesForRound, but returns the whole round.
        if (round > Rounds.Count)
        {
            return null;
        }

        return Rounds [round - 1];
	}
}

[System.Serializable]
public class RoundData
{
    [XmlElement ("Matches")] public List<MatchData> Matches;
    [XmlElement ("StartTime")] public int StartTime;

    public RoundData()
    {
        Matches = new List<MatchData>();
    }

    public bool Extract(GSData data)
    {
        bool res = true;
        // A missing Matches list fails the round, while an empty list is accepted and leaves
        // Matches empty.
        List<GSData> resolvedMatches = data.GetGSDataList("Matches");
        if (resolvedMatches == null)
        {
            Debug.LogError(Topic.Slam, "Couldn't find \"Matches\" in extraction data");
            return false;
        }

        for (int i = 0; i < resolvedMatches.Count; ++i)
        {
            MatchData matchData = new MatchData();
            // After the first failed match, the later MatchData objects are added without being
            // extracted, for the same short-circuit reason as in SlamData.
            res = res && matchData.Extract(resolvedMatches[i]);
            Matches.Add(matchData);
        }

        // -1 marks a round whose StartTime key is absent.
        StartTime = data.GetInt("StartTime") == null ? -1 : (int)data.GetInt("StartTime");
        return res;
    }
}

[System.Serializable]
public class MatchData
{
    [XmlElement ("Contender1")] public Contender Contender1;
	[XmlElement ("Contender2")] public Contender Contender2;

    [XmlElement ("Winner")] public Contender Winner;
    [XmlElement ("Loser")] public Contender Loser;

    [XmlElement ("MatchID")] public string MatchID;
	[XmlElement ("Finished")] public bool Finished;

	public MatchData ()
	{

	}

	/// <summary>
	/// A contender, winner or loser stays null when its key is absent. Only the Contender1 and
	/// Contender2 results reach res; the Winner and Loser results are ignored.
	/// </summary>
	public bool Extract (GSData data)
	{
        bool res = true;

        GSData c1 = data.GetGSData("Contender1");
        if (c1 != null)
        {
            Contender1 = new Contender();
            res = res && Contender1.Extract(c1);
        }

        GSData c2 = data.GetGSData("Contender2");
        if (c2 != null)
        {
            Contender2 = new Contender();
            res = res && Contender2.Extract(c2);
        }

        GSData winner = data.GetGSData("Winner");
        if (winner != null)
        {
            Winner = new Contender();
            Winner.Extract(winner);
        }

        GSData loser = data.GetGSData("Loser");
        if (loser != null)
        {
            Loser = new Contender();
            Loser.Extract(loser);
        }

        // A MatchID key whose value is null becomes an empty string.
        MatchID = data.GetString("MatchID") != null ? data.GetString("MatchID") : string.Empty;
        // Finished is false when the key is absent.
        Finished = data.GetBoolean("Finished") != null && (bool)data.GetBoolean("Finished");

        return res;
    }
}

[System.Serializable]
public class Contender
{
    [XmlElement ("GSID")] public string GSID;
    [XmlElement ("Name")] public string Name;
    [XmlElement ("Time")] public float Time;
    [XmlElement ("Started")] public bool Started;
    [XmlElement ("Disconnected")] public bool Disconnected;
    [XmlElement ("FalseStarted")] public bool FalseStarted;
    [XmlElement ("Finished")] public bool Finished;
    [XmlElement ("Rank")] public int Rank;

    /// <summary>
    /// -1 in Time and Rank marks a value that was never set, the same value Extract uses for
    /// missing keys.
    /// </summary>
    public Contender()
    {
        Time = -1;
        Rank = -1;
    }

    /// <summary>
    /// Sets the name and id with the same -1 defaults for Time and Rank.
    /// </summary>
    public Contender(string name, string id, int? peerId)
	{
        Time = -1;
        Rank = -1;
        Name = name;
        GSID = id;
	}

	public bool Extract (GSData data)
	{
        // A missing id or displayName becomes "BLANK", missing numbers become -1 and missing flags
        // become false. This method always returns true, so a Contender never fails its parent.
        GSID = data.GetString("id") != null ? data.GetString("id") : "BLANK";
        Name = data.GetString("displayName") != null ? data.GetString("displayName") : "BLANK";
        Time = data.GetFloat("time") == null ? -1 : (float)data.GetFloat("time");

        Started = data.GetBoolean("started") != null && (bool)data.GetBoolean("started");
        Disconnected = data.GetBoolean("disconnected") != null && (bool)data.GetBoolean("disconnected");
        FalseStarted = data.GetBoolean("falseStarted") != null && (bool)data.GetBoolean("falseStarted");
        Finished = data.GetBoolean("finished") != null && (bool)data.GetBoolean("finished");
        Rank = data.GetInt("rank") == null ? -1 : (int)data.GetInt("rank");

        return true;
	}
}
