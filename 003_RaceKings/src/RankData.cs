/*
 * Converts rank and stage definitions received from the server into the client form, where raw
 * server objectives become parsed objective objects.
 */
using System.Collections.Generic;

public class ServerRankData
{
	public int								Rank;
	public int								Stage;
	public List<ServerRankObjective>		Objectives = new List<ServerRankObjective>();
	public List<RankPrize>					Prizes = new List<RankPrize>();
	public long								CashCap;
	public int								CashPerGold;

	public override string ToString()
	{
		return $"{Rank}.{Stage}";
	}
}

public class RankData
{
	public int								Rank;
	public int								Stage;
	public List<BaseRankObjective>			Objectives = new List<BaseRankObjective>();
	public List<RankPrize>					Prizes = new List<RankPrize>();
	public long								CashCap;
	public int								CashPerGold;

	public static RankData FromServerRankData(ServerRankData serverRankData)
	{
		RankData result = new RankData();
		result.Rank = serverRankData.Rank;
		result.Stage = serverRankData.Stage;
		result.CashCap = serverRankData.CashCap;
		result.CashPerGold = serverRankData.CashPerGold;
		result.Objectives = new List<BaseRankObjective>();
		// A null server objective list yields an empty list rather than null.
		if (serverRankData.Objectives != null)
		{
			foreach(ServerRankObjective serverObjective in serverRankData.Objectives)
			{
				// Each objective is parsed through RankManager and added in server order, so
				// indexes match the server list.
				result.Objectives.Add(RankManager.ParseRankObjectiveFromServer(serverObjective));
			}
		}
		// The prize list is the same List object as the server data's, so changes through either
		// one show in both.
		result.Prizes = serverRankData.Prizes;
		return result;
	}

	public override string ToString()
	{
		return string.Format("Rank: {0}.{1}, Cash Cap: {2}, CashPerGold: {3}", Rank, Stage, CashCap, CashPerGold);
	}
}
