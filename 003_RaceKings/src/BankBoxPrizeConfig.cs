/*
 * Top level of a weighted prize tree for one box type, which can total its weights over the whole
 * tree or over its direct groups only.
 */
using System.Collections.Generic;

public class BankBoxPrizeConfig
{
	public string BoxType;
	public List<BankBoxPrizeGroup> PrizeGroups		= new List<BankBoxPrizeGroup>();

	public BankBoxPrizeConfig()
	{
	}
	
	public int GetTotalConfigurationWeight()
	{
		int totalWeight = 0;

		if (PrizeGroups != null)
		{
			foreach (BankBoxPrizeGroup prizeGroup in PrizeGroups)
			{
				totalWeight += prizeGroup.GetTotalWeightOfGroup();
			}
		}

		return totalWeight;
	}

	/// <summary>
	/// Adds only each direct group's own Weight, ignoring nested groups and entries.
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
		
		return totalWeight;
	}
}
