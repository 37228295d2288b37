/*
 * Holds the sprites for rank icons, stars, pips and rarity icons in one asset. Create loads it
 * from Resources into the static Instance, which stays null and logs an error if loading fails.
 */
using UnityEngine;

public class RankAssets : ScriptableObject
{
	public static RankAssets Instance;

	public Sprite []		RankIcons;

	public Sprite			RankStar;
	public Sprite			RankStarEmpty;

	public Sprite			RankPip1;
	public Sprite			RankPip2;
	public Sprite			RankPip3;
	public Sprite			RankPipEmpty;

	public Sprite []		RarityIcons;

	public static void Create()
	{
		Instance = Resources.Load<RankAssets>("RankAssets");
		if (Instance == null)
		{
			Debug.LogError(Topic.UI, "Failed to load rank assets!");
		}
	}
}
