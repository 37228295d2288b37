using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the rows of the leaderboard screen: the screen fills the entry list, then AssembleLeaderboard() makes one row per entry
/// (a player row, or a prize row for top-down prize bands) under the content transform.
/// </summary>
public class LeaderboardAssembler : MonoBehaviour
{
	public enum eEntryType
	{
		Standard,
		LocalPlayer,
		TopDown
	}

	public class Entry
	{
		public eEntryType EntryType;
		public string Name;
		public string TeamName;
		public string Place;
		public string Score;
		public string FacebookId;
		public int PlayerRank;
		public PrizeBand PrizeBand;
		public int LastSeasonTeamRank;
		public int LastSeasonTotalEntries;
	}

	[SerializeField]
	private RectTransform Content;

	[SerializeField]
	private LeaderboardScreenEntry EntryPrefab;

	[SerializeField]
	private LeaderboardScreenPrizeEntry PrizeEntryPrefab;

	[SerializeField]
	private float ScoreCharacterWidth = 24f;

	[SerializeField]
	private float MinimumScoreWidth = 100f;

	private readonly List<Entry> Entries = new List<Entry>();

	private readonly List<GameObject> Rows = new List<GameObject>();

	public RectTransform PlayerEntryTransform { get; private set; }

	public void EntryListClear()
	{
		Entries.Clear();
	}

	public void EntryListAdd(Entry entry)
	{
		Entries.Add(entry);
	}

	public void AssembleLeaderboard()
	{
		foreach (GameObject row in Rows)
		{
			Destroy(row);
		}
		Rows.Clear();
		PlayerEntryTransform = null;

		int longestScore = 0;
		int numPlayers = 0;
		foreach (Entry entry in Entries)
		{
			if (entry.EntryType != eEntryType.TopDown)
			{
				numPlayers++;
				longestScore = Mathf.Max(longestScore, string.IsNullOrEmpty(entry.Score) ? 0 : entry.Score.Length);
			}
		}
		int scoreLength = (int)Mathf.Max(MinimumScoreWidth, longestScore * ScoreCharacterWidth);

		foreach (Entry entry in Entries)
		{
			GameObject row;
			if (entry.EntryType == eEntryType.TopDown)
			{
				LeaderboardScreenPrizeEntry prizeEntry = Instantiate(PrizeEntryPrefab);
				prizeEntry.Initialise(entry);
				row = prizeEntry.gameObject;
			}
			else
			{
				LeaderboardScreenEntry playerEntry = Instantiate(EntryPrefab);
				playerEntry.Initialise(entry, scoreLength, numPlayers);
				row = playerEntry.gameObject;
				if (entry.EntryType == eEntryType.LocalPlayer)
				{
					PlayerEntryTransform = playerEntry.GetComponent<RectTransform>();
				}
			}
			row.transform.SetParent(Content, false);
			Rows.Add(row);
		}
	}
}
