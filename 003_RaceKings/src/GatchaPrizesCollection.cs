/*
 * Keeps a prize table in a Unity asset and converts it to and from JSON with GameSparks GSJson.
 * ToJson turns each prize into a dictionary and serializes the list. Extract clears the list,
 * parses a JSON array and adds only the entries that FromDictionary accepts. PercentageChance
 * changes only through UpdatePercentageChance, which needs the summed weight of all prizes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable()]
public class GatchaPrizesCollection : ScriptableObject {
    public List<GatchaPrize> GatchaPrizes = new List<GatchaPrize>();

    public string ToJson(bool excludeId = true) {

        var dictList = new List<Dictionary<string, object>>();
        foreach(GatchaPrize prize in GatchaPrizes) {
            dictList.Add(prize.ToDictionary(excludeId));
        }
        return GameSparks.Core.GSJson.To(dictList);
    }
    public void Extract(string ret) {
        this.GatchaPrizes.Clear();

        // The cast throws if the top-level JSON value is not an array.
        var ob = (List<object>)GameSparks.Core.GSJson.From(ret);

        
        foreach (var data in ob) {

            var pr = new GatchaPrize();
            // Elements that fail to parse are skipped rather than stopping the whole extract.
            if (pr.FromDictionary((Dictionary<string, object>)data) == true) {
                GatchaPrizes.Add(pr);
            }
        }

    }
}

[Serializable()]
public class GatchaPrize {
    public double PercentageChance {
        get;
        private set;
    }

    public eGatchaPrizeType PrizeType;
    public int PrizeAmount;

    // This is used to derive percentage chance for the player
    public int Weight;

    // MongoDB identifier to enable easy updates to this prize data from server
    public string Id;

    public GatchaPrize() {
    }

    public GatchaPrize(eGatchaPrizeType type, int amount, int weight) {
        PrizeType = type;
        PrizeAmount = amount;
        Weight = weight;
    }

    /// <summary>
    /// Update the currency chance once every Prize has had a weighting assigned
    /// </summary>
    public void UpdatePercentageChance(int totalWeight) {
        // On zero, PercentageChance keeps its previous value, which is 0 for a new prize.
        if (Weight == 0 || totalWeight == 0) {
            // Either this chance or the total weighting is zero, this means no chance for the player to win this prize
            return;
        }

        // The result is a fraction, not a percent: a weight of 25 out of a total of 100 gives
        // 0.25.
        PercentageChance = (double)Weight / (double)totalWeight;
    }


    public Dictionary<string, object> ToDictionary(bool excludeId = true) {
        var dict = new Dictionary<string, object>();
        if (excludeId == false) {
            // The id is nested as {"_id": {"$oid": Id}}, the same shape FromDictionary reads back.
            dict["_id"] = new Dictionary<string, object>() {
                { "$oid", Id }
            };
        }
        dict["PrizeType"] = PrizeType;
        dict["PrizeAmount"] = PrizeAmount;
        dict["Weight"] = Weight;
        dict["PercentageChance"] = PercentageChance;
        return dict;
    }

    public bool FromDictionary(Dictionary<string, object> dict) {

        if (dict.ContainsKey("_id")) {
            var _id = (Dictionary<string, object>)dict["_id"];
            if (_id.ContainsKey("$oid")) {
                Id = _id["$oid"].ToString(); 
            }
        }

        if (dict.ContainsKey("PrizeType")) {        
            // Undefined values fall back to Cash, and defined ones are parsed from their string
            // form.
            if (!Enum.IsDefined(typeof(eGatchaPrizeType), dict["PrizeType"])) {
                PrizeType = eGatchaPrizeType.Cash;
            }
            else
                PrizeType = (eGatchaPrizeType)Enum.Parse(typeof(eGatchaPrizeType), dict["PrizeType"].ToString());
        }
        // Missing keys leave the current field values and still count as success.
        if (dict.ContainsKey("PrizeAmount")) {
            // A failed parse sets the field to 0 and rejects the entry, but Id and PrizeType may
            // already have been written.
            if (!int.TryParse(dict["PrizeAmount"].ToString(), out PrizeAmount)) {
                return false;
            }
        }
        if (dict.ContainsKey("Weight")) {
            if (!int.TryParse(dict["Weight"].ToString(), out Weight)) {
                return false;
            }
        }

        return true;
    }

}

public enum eGatchaPrizeType {
    Cash,
    Premium
}
