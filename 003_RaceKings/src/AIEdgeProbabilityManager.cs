/*
 * Stores AI edge probability arrays received from the server, indexed first by base car class and
 * then by upgrade pip count. AddProbabilities unpacks a response's script data into entries and
 * stores each one through AddProbability. HasProbability and GetProbability later read the same
 * dictionary. Awake must create that dictionary before any of these run. A lookup that misses gets
 * a fixed default array rather than null.
 */
using System.Collections.Generic;
using GameSparks.Core;
using System.Diagnostics;
using System;

public class AIEdgeProbabilityManager : SimpleSingleton<AIEdgeProbabilityManager>
{
	/// <summary>
	/// For each class, a list whose index is the pip count; slots that were never filled stay null
	/// and count as missing.
	/// </summary>
	private Dictionary<string, List<float[]>> ProbabilitiesByClass;

	// This should never happen, but jic!
	private float[] DefaultUpgradeProbablility = new float[] { 0.33f, 0.83f, 0.97f, 1.00f };

	private void Awake()
	{
		ProbabilitiesByClass = new Dictionary<string, List<float[]>>();
	}

	public bool HasProbability(string baseCarClass, int numUpgradePips)
	{
		if( String.IsNullOrEmpty(baseCarClass) )
		{
			return false;
		}

		List<float[]> probabilities;
		ProbabilitiesByClass.TryGetValue(baseCarClass, out probabilities);
		if (probabilities == null || numUpgradePips < 0 || numUpgradePips >= probabilities.Count || probabilities[numUpgradePips] == null)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// An empty class returns the default with no log. Other misses (unknown class, negative pips,
	/// pips past the list's end, or a null slot) log an error and then return the same default
	/// array.
	/// </summary>
	public float[] GetProbability(string baseCarClass, int numUpgradePips)
	{
		if( String.IsNullOrEmpty(baseCarClass) )
		{
			return DefaultUpgradeProbablility;
		}

		List<float[]> probabilities;
		ProbabilitiesByClass.TryGetValue(baseCarClass, out probabilities);
		if (probabilities == null || numUpgradePips < 0 || numUpgradePips >= probabilities.Count || probabilities[numUpgradePips] == null)
		{
			float[] def = DefaultUpgradeProbablility;
			Debug.LogError(Topic.AI, "GetProbability(baseCarClass: {0}, numUpgradePips: {1}) : NO VALUE: RETURNING DEFAULT",
				baseCarClass, numUpgradePips, def == null ? "(null)" : def.Join(", ") );
			return def;
		}

		return probabilities[numUpgradePips];
	}

	/// <summary>
	/// Null or invalid entries are logged and rejected with false. A later entry with the same
	/// class and pips replaces the earlier array.
	/// </summary>
	private bool AddProbability(AIEdgeProbabilitiesEntry probability)
	{
		if (probability != null && probability.IsValid())
		{
			List<float[]> probabilities;
			ProbabilitiesByClass.TryGetValue(probability.Class, out probabilities);
			if (probabilities == null)
			{
				probabilities = new List<float[]>(probability.Pips);
				ProbabilitiesByClass[probability.Class] = probabilities;
			}
			// The list is grown to Pips + 1 slots, passing null for the new ones. For example, a
			// first entry for class "B" with Pips 3 gives four slots: index 3 holds its array, and
			// indices 0 to 2 stay null until their own entries arrive.
			if (probabilities.Count < probability.Pips + 1)
			{
				probabilities.Resize<float[]>(probability.Pips + 1, null);
			}
			probabilities[probability.Pips] = probability.Probs;

			return true;
		}
		else
		{
			Debug.LogError(Topic.AI, "Received bad AI ProbabilitiesEntry from the server: {0}",
				probability == null ? "(null)" : probability.ToString() );
		}
		return false;
	}
	
	/// <summary>
	/// Returns false when the response or its script data is missing, or when any entry is
	/// rejected. A missing or empty entry list only logs, and the method still returns true.
	/// </summary>
	public bool AddProbabilities(GSTypedResponse response)
	{
		if (response == null || response.ScriptData == null)
		{
			Debug.LogError(Topic.AI, "Got NO probabilities from server #1");
			return false;
		}

		GSData data = response.ScriptData;

		bool allEntriesValid = true;
		
		List<GSData> entries = data.GetGSDataList("AIEdgeProbabilities");
		if (entries != null)
		{
			List<AIEdgeProbabilitiesEntry> ents = entries.ToObjectList<AIEdgeProbabilitiesEntry>();
			if (ents.Count < 1)
			{
				Debug.LogError(Topic.AI, "Got NO ({0}) probabilities from server #2", ents.Count);
			}

			foreach (AIEdgeProbabilitiesEntry ent in ents)
			{
				// The non-short-circuit &= still calls AddProbability after a failure, so every
				// later valid entry is still stored.
				allEntriesValid  &= AddProbability(ent);
			}
		}
		else
		{
			Debug.LogError(Topic.AI, "Got NO probabilities from server #3");
		}

		return allEntriesValid;
	}

	/// <summary>
	/// Calls to this method are compiled away unless DEBUG_LOGS is defined.
	/// </summary>
	[Conditional("DEBUG_LOGS")]
	private void DumpProbabilities()
	{
		if (Debug.Enabled(Topic.AI))
		{
			foreach (KeyValuePair<string, List<float[]>> entry in ProbabilitiesByClass)
			{
				List<float[]> probabilities = entry.Value;

				int index = 0;
				foreach (float[] probability in probabilities)
				{
					++index;
				}
			}
		}
	}

}
