/*
 * Shows the player's rank in the current race event through a localised format string. Refresh
 * runs once at Start, and again whenever callers refresh it through IRefreshable. It leaves the
 * text unchanged when there is no text object, no current event or no player entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardRankDisplay : MonoBehaviour, IRefreshable
{
	[SerializeField]
	[Tooltip("Text object used to show the leaderboard position.")]
	private Text Text;

	[SerializeField]
	[Tooltip("Key of the localised string displayed on the leaderboard position.")]
	private string LocalisedTextKey = "TEXT_HUB_SCREEN_LEADERBOARD_RANK";

	private void Start()
	{
		Refresh();
	}

	public void Refresh()
	{
		if (Text == null)
		{
			return;
		}
		RaceEventBase currentRaceEventBase = RaceEventManager.CurrentRaceEventBase;
		if (currentRaceEventBase == null)
		{
			return;
		}
		LeaderboardEntry playerEntryForEvent = SingletonBehaviour<LeaderboardManager>.Instance.GetPlayerEntryForEvent(currentRaceEventBase);
		if (playerEntryForEvent != null)
		{
			Text.text = Language.Format(LocalisedTextKey, playerEntryForEvent.Rank);
		}
	}
}
