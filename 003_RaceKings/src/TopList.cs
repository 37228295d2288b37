/*
 * Keeps items sorted with the default comparer and capped at MaxItems, where 0 means no cap.
 */
using UnityEngine;
using System.Collections.Generic;

public class TopList<T> : List<T>
{
	private int MaxItems;

	
	public TopList(int maxItems)
	{
		MaxItems = maxItems;
	}
	
	public void Insert(T item)
	{		
		int index = BinarySearch(item);
		
		if(index < 0)
			index = ~index;
				
		if(MaxItems == 0 || index < MaxItems)
		{
			Insert(index, item);
			
			if((MaxItems > 0) &&
				(Count > MaxItems))
			{
				// Removes the item pushed past the cap.
				RemoveAt(MaxItems);
			}
		}
	}
}
