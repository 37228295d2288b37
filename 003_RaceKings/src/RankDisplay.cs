/*
 * Shows the player's leaderboard rank for a race event in a text label, rewriting the label and
 * IsInEvent only when the rank from the leaderboard manager differs from the one last shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankDisplay : MonoBehaviour
{
    [SerializeField]
    private Image Icon;

    public Text Rank;
    public bool IsInEvent;

    private PlayerLeaderboardRank LastRank;

    public void Refresh(RaceEventBase raceEvent)
    {
        LeaderboardManager manager = SingletonBehaviour<LeaderboardManager>.Instance;
        // With no manager instance the label keeps its previous text.
        if (manager != null)
        {
            PlayerLeaderboardRank rank = manager.GetPlayerRank(raceEvent);
            if (rank != LastRank)
            {
                IsInEvent = rank.Valid;
                Rank.text = rank.ToString();
                LastRank = rank;
            }
        }
    }
}
