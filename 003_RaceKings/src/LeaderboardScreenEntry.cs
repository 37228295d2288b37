/*
 * Fills one leaderboard row from an assembler entry: labels, team name, last season's team
 * position badge, colours, avatar, zebra striping, score column width and rank icon. Standard rows
 * get an avatar derived from the player's name. The local player's row uses its own colours and
 * profile avatar, and it may fetch the team name in a coroutine that sets the label later.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardScreenEntry : MonoBehaviour
{
	[SerializeField]
	private Text PlaceLabel;

	[SerializeField]
	private Text NameLabel;

	[SerializeField]
	private Text ScoreLabel;

	[SerializeField]
	private Text TeamLabel;

	[SerializeField]
	private GameObject TeamsParent;

	[SerializeField]
	private Image[] ForegroundGraphics;

	[SerializeField]
	private Image Background;

	public Image Avatar;

	[SerializeField]
	private Image ZebraOverlay;

	[SerializeField]
	private Image RankIcon;

	[SerializeField]
	private GameObject LastTournamentTeamPositionGroup;

	[SerializeField]
	private Text LastTournamentTeamPositionHeader;

	[SerializeField]
	private Image LastTournamentTeamPositionRibbon;

	[SerializeField]
	private Text LastTournamentTeamPosition;

	[SerializeField]
	private Color PlayerEntryBGColour;

	[SerializeField]
	private Color PlayerEntryFGColour;

	[SerializeField]
	private Color OtherEntryBGColour;

	[SerializeField]
	private Color OtherEntryFGColour;

	[NonSerialized]
	public LeaderboardAssembler.Entry Entry;

	public void Initialise(LeaderboardAssembler.Entry entry, int scoreLength, int numPlayersInLeaderboard)
	{
		Entry = entry;
		PlaceLabel.text = entry.Place;
		NameLabel.text = entry.Name.ToUpper();
		ScoreLabel.text = entry.Score;
		if (TeamLabel != null)
		{
			TeamLabel.text = entry.TeamName;
		}
		if (TeamsParent != null)
		{
			TeamsParent.SetActive(!string.IsNullOrEmpty(entry.TeamName));
		}
		bool flag = false;
		// Ranks 1 to 5 show exactly, with the ribbon and the position header. Ranks 6 to 19 are
		// rounded up to a multiple of 5, so 7 shows 10. Ranks 20 to 100 are rounded up to a
		// multiple of 10, so 23 shows 30.
		if (entry.LastSeasonTeamRank > 0)
		{
			if (entry.LastSeasonTeamRank <= 100)
			{
				LastTournamentTeamPositionGroup.SetActive(value: true);
				LastTournamentTeamPositionRibbon.gameObject.SetActive(value: false);
				LastTournamentTeamPositionHeader.text = Language.Get("TEXT_LEADERBOARD_TEAM_POSITION_HEADER_TOP");
				if (entry.LastSeasonTeamRank >= 20)
				{
					int num = Mathf.CeilToInt((float)entry.LastSeasonTeamRank / 10f) * 10;
					LastTournamentTeamPosition.text = num.ToString();
				}
				else if (entry.LastSeasonTeamRank > 5)
				{
					int num2 = Mathf.CeilToInt((float)entry.LastSeasonTeamRank / 5f) * 5;
					LastTournamentTeamPosition.text = num2.ToString();
				}
				else
				{
					LastTournamentTeamPositionRibbon.gameObject.SetActive(value: true);
					LastTournamentTeamPositionHeader.text = Language.Get("TEXT_LEADERBOARD_TEAM_POSITION_HEADER_POSITION");
					LastTournamentTeamPosition.text = entry.LastSeasonTeamRank.ToString();
				}
				flag = true;
			}
			else if (entry.LastSeasonTotalEntries > 0)
			{
				// Places the rank in 5% buckets of the total and shows it only for the top two
				// buckets. Example: rank 150 of 2000 gives ceil(150 / 2000 × 20) = ceil(1.5) = 2,
				// so the badge shows "10%".
				float num3 = Mathf.Ceil((float)entry.LastSeasonTeamRank / (float)entry.LastSeasonTotalEntries * 20f);
				if (num3 <= 2f)
				{
					LastTournamentTeamPositionGroup.SetActive(value: true);
					LastTournamentTeamPositionRibbon.gameObject.SetActive(value: false);
					LastTournamentTeamPositionHeader.text = Language.Get("TEXT_LEADERBOARD_TEAM_POSITION_HEADER_TOP");
					LastTournamentTeamPosition.text = num3 * 5f + "%";
					flag = true;
				}
			}
		}
		// Branches above only switch the group on, so this resets it whenever no badge was chosen.
		LastTournamentTeamPositionGroup.SetActive(flag);
		Color backgroundColour = OtherEntryBGColour;
		Color textColour = OtherEntryFGColour;
		if (entry.EntryType == LeaderboardAssembler.eEntryType.Standard)
		{
			int num4 = 0;
			// Adds up the name's code points to pick a stable avatar for other players.
			// ConvertToUtf32 throws on a lone surrogate or on the low half of a pair, and the
			// catch skips that index.
			for (int i = 0; i < entry.Name.Length; i++)
			{
				try
				{
					num4 += char.ConvertToUtf32(entry.Name, i);
				}
				catch (ArgumentException)
				{
				}
			}
			// Maps the sum to 1 to 20. Example: "AB" gives 65 + 66 = 131, and 131 % 20 + 1 = 12
			// loads "avatar_12".
			int num5 = num4 % 20 + 1;
			Avatar.sprite = Resources.Load<Sprite>("avatar_" + num5);
		}
		else if (entry.EntryType == LeaderboardAssembler.eEntryType.LocalPlayer)
		{
			backgroundColour = PlayerEntryBGColour;
			textColour = PlayerEntryFGColour;
			Avatar.sprite = SocialManager.Get.PlayerFacebookSprite ?? Resources.Load<Sprite>("avatar_" + ProfileManager.PlayerProfile.AvatarID);
			// The team name is fetched only when the list has fewer than two players and the entry
			// has no team name. The coroutine fills the label later.
			if (numPlayersInLeaderboard < 2 && TeamManager.TeamsAccessible && TeamManager.IsTeamMember && string.IsNullOrEmpty(entry.TeamName))
			{
				StartCoroutine(GetLocalPlayerTeamCoroutine());
			}
		}
		Background.color = backgroundColour;
		PlaceLabel.color = textColour;
		NameLabel.color = textColour;
		ScoreLabel.color = textColour;
		if (TeamLabel != null)
		{
			TeamLabel.color = textColour;
		}
		Image[] foregroundGraphics = ForegroundGraphics;
		foreach (Image image in foregroundGraphics)
		{
			image.color = textColour;
		}
		// Stripes rows with even places, but never the local player's row. Place must parse as an
		// integer.
		ZebraOverlay.gameObject.SetActive(int.Parse(entry.Place) % 2 == 0 && entry.EntryType != LeaderboardAssembler.eEntryType.LocalPlayer);
		RectTransform component = ScoreLabel.GetComponent<RectTransform>();
		Vector2 sizeDelta = component.sizeDelta;
		// The score column width comes from the caller, so every row can use the same width.
		sizeDelta.x = scoreLength;
		component.sizeDelta = sizeDelta;
		if (RankIcon != null)
		{
			if (entry.PlayerRank != -1)
			{
				// PlayerRank is 1-based, so it is shifted by one to index the icon array. -1 hides
				// the icon.
				RankIcon.sprite = RankAssets.Instance.RankIcons[entry.PlayerRank - 1];
			}
			else
			{
				RankIcon.enabled = false;
			}
		}
	}

	private IEnumerator GetLocalPlayerTeamCoroutine()
	{
		TeamManager.TeamResult teamResult = new TeamManager.TeamResult();
		yield return StartCoroutine(TeamManager.GetMyTeamAndGlobalConfig(teamResult));
		// A failed request or a missing team leaves the row unchanged.
		if (!teamResult.Success || teamResult.Team == null)
		{
			yield break;
		}
		if (!string.IsNullOrEmpty(teamResult.Team.Name))
		{
			TeamLabel.text = teamResult.Team.Name;
			TeamsParent.SetActive(value: true);
		}
	}
}
