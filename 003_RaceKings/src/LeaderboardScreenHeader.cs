/*
 * Fills the header from the current race event: the localised upper-case title, a countdown to the
 * event's end date when a timer is assigned, and the tile sprite. The existing image is kept when
 * loading the sprite returns null.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardScreenHeader : MonoBehaviour
{
	[SerializeField]
	protected Text EventName;

	[SerializeField]
	private Image EventImage;

	[SerializeField]
	private TimerDisplay TimeRemaining;

	public virtual void Initialise()
	{
		EventName.text = Language.Format("TEXT_LEADERBOARD_NAME", Language.Get(RaceEventManager.CurrentRaceEventBase.LocalisedTextTag)).ToUpper();
		if (TimeRemaining != null)
		{
			TimeRemaining.SetEnd(RaceEventManager.CurrentRaceEventBase.EndDate);
		}
		Sprite sprite = RaceEventManager.CurrentRaceEventBase.LoadTileSprite();
		if (sprite != null)
		{
			EventImage.sprite = sprite;
		}
	}
}
