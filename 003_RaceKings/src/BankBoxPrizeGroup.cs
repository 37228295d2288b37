/*
 * A weighted node of the prize tree that may hold nested groups and prize entries, with two ways
 * of totalling weight.
 */
using System.Collections.Generic;
using UnityEngine.Assertions;

public class BankBoxPrizeGroup
{
	public string					FriendlyName;
	public int						Weight							= 0;
	public List<BankBoxPrizeGroup>	PrizeGroups						= new List<BankBoxPrizeGroup>();
	public List<BankBoxPrizeGroupEntry> PrizeGroupPrizeEntries		= new List<BankBoxPrizeGroupEntry>();

	/// <summary>
	/// Own weight, plus each nested group's full total, plus direct entries: weight 10 with a child
	/// of weight 5 holding entries 2 and 3, and an own entry 4, gives 10 + 10 + 4 = 24.
	/// </summary>
	public int GetTotalWeightOfGroup()
	{
		int totalWeight = Weight;

		if (PrizeGroups != null)
		{
			foreach (BankBoxPrizeGroup prizeGroup in PrizeGroups)
			{
				totalWeight += prizeGroup.GetTotalWeightOfGroup();
			}
		}

		if (PrizeGroupPrizeEntries != null)
		{
			foreach (BankBoxPrizeGroupEntry subPrizeGroup in PrizeGroupPrizeEntries)
			{
				totalWeight += subPrizeGroup.Weight;
			}
		}

		return totalWeight;
	}

	/// <summary>
	/// Counts direct children only and leaves out this group's own Weight; the same example gives 5
	/// + 4 = 9.
	/// </summary>
	public int GetTotalWeightOfThisTier()
	{
		int totalWeight = 0;

		if (PrizeGroups != null)
		{
			foreach (BankBoxPrizeGroup prizeGroup in PrizeGroups)
			{
				totalWeight += prizeGroup.Weight;
			}
		}

		if (PrizeGroupPrizeEntries != null)
		{
			foreach (BankBoxPrizeGroupEntry subPrizeGroup in PrizeGroupPrizeEntries)
			{
				totalWeight += subPrizeGroup.Weight;
			}
		}

		return totalWeight;
	}	
}
