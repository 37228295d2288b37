/*
 * Loads a ScriptableObject asset of bet tiers and answers lookups against it. Each tier pairs a
 * stake amount with the car classes allowed at that stake. Create must run first, because it sets
 * the static Instance that callers use.
 */
using UnityEngine;

public class BetRestrictions : ScriptableObject 
{
	[System.Serializable]
	public class Bet
	{
		public int Amount;
		public CarPerformanceParams.CarClass[] Classes;

		/// <summary>
		/// Compares each enum value's name with the string, so the match is exact and
		/// case-sensitive.
		/// </summary>
		public bool ClassAllowed(string carClass)
		{
			foreach(CarPerformanceParams.CarClass carClassValue in Classes)
			{
				if(carClassValue.ToString() == carClass)
				{
					return true;
				}
			}

			return false;
		}
	}
	
	public static BetRestrictions Instance;
	public Bet[] Bets;

	public static void Create()
	{
		Instance = Resources.Load<BetRestrictions>("BetRestrictions");
		if(Instance == null)
		{
			Debug.LogError(Topic.Bets, "Failed to load bet restrictions!");
		}
	}

	/// <summary>
	/// The rank is the one-based index of the first tier that lists the class. For example, a class
	/// first found in Bets[2] needs rank 3. A class in no tier needs rank 1.
	/// </summary>
	public int GetRequiredRankFromClass(CarPerformanceParams.CarClass carClass)
	{
		for(int i = 0; i < Bets.Length; ++i)
		{
			Bet bet = Bets[i];
			foreach(var validClass in bet.Classes)
			{
				if(validClass == carClass)
				{
					return i + 1;
				}
			}
		}

		return 1;
	}

	public Bet GetBet( int amount )
	{
		foreach( var bet in Bets )
		{
			if( bet.Amount == amount )
			{
				return bet;
			}
		}

		return null;
	}

	public int GetBetIndex( int amount )
	{
		for( int i = 0; i < Bets.Length; ++i )
		{
			var bet = Bets[i];
			if( bet.Amount == amount )
			{
				return i;
			}
		}

		return -1;
	}
}
