/*
 * Shows a brief screen between sessions with the player's active car, the track name, the session
 * rating, a countdown to the session's end and a rendered car snapshot. It then replaces itself
 * with the wager screen. Start fills every field once and requests the snapshot asynchronously.
 * Update keeps polling the rating until a positive value arrives, and removes the screen after six
 * seconds of display. A deferred action scheduled in Start also calls RemoveScreen.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[DebuggableClass(DebugPanelFlags.StaticOnly)]
public class SessionChangeoverScreen : UIScreen
{
	private const float SCREEN_DISPLAY_TIME = 6f;

	[DebugEdit(null)]
	public static bool AlwaysShowSessionChangeoverScreen;

	[SerializeField]
	[Header("Session Changeover Screen")]
	private Text CarModelName;

	[SerializeField]
	private Text TrackName;

	[SerializeField]
	private Text SessionRating;

	[SerializeField]
	private Image CarSnapshot;

	[SerializeField]
	private TimerDisplay SessionTimer;

	[SerializeField]
	private Transform DefaultSpline;

	[SerializeField]
	[KeyboardShortcut(KeyCode.Return)]
	private Button RaceButton;

	/// <summary>
	/// Seconds since the screen started, summed from frame deltas in Update.
	/// </summary>
	private float DisplayTime;

	/// <summary>
	/// Set once RemoveScreen has run, so Update does not open a second wager screen on later
	/// frames.
	/// </summary>
	private bool RemovalTriggered;

	/// <summary>
	/// A value of zero or less means no rating is known yet. Update keeps polling the session
	/// manager while that is so.
	/// </summary>
	private float LastKnownSessionRating;

	protected override void Start()
	{
		base.Start();
		PlayerProfile playerProfile = ProfileManager.PlayerProfile;
		string trackName = SimpleSingleton<SessionManager>.Instance.CurrentTrackData(RaceEventManager.CurrentRaceEvent).TrackName;
		CarModelName.text = Language.Format("TEXT_SESSION_CHANGEOVER_YOUR_CAR", Language.Get(playerProfile.GetActiveCar().CarInstance.Item.ModelData.ManufacturerName), Language.Get(playerProfile.GetActiveCar().CarInstance.Item.ShortName));
		TrackName.text = TrackNames.GetLocalisedTrackName(trackName).ToUpper();
		LastKnownSessionRating = SimpleSingleton<SessionManager>.Instance.SessionRating;
		// Until a positive rating exists, a placeholder is shown. Update swaps in the real value
		// once it appears.
		if (LastKnownSessionRating > 0f)
		{
			SessionRating.text = "§" + SessionManager.FormatSessionRating(LastKnownSessionRating);
		}
		else
		{
			SessionRating.text = "§...";
		}
		SessionTimer.SetEnd(SessionHelpers.SessionEndTime(RaceEventManager.CurrentRaceEvent));
		Vector2 sizeDelta = CarSnapshot.rectTransform.sizeDelta;
		// Asks the photo studio for a render target size that matches the image's current rect
		// size.
		Vector2 renderTargetSize = CarPhotoStudio.GetRenderTargetSize(new Vector2(sizeDelta.x, CarSnapshot.rectTransform.sizeDelta.y));
		// Kept hidden until the snapshot callback succeeds, so no empty or stale sprite is visible
		// meanwhile.
		CarSnapshot.gameObject.SetActive(false);
		CarPhotoStudio.RequestSnapshot(renderTargetSize, playerProfile.GetActiveCar().CarInstance.Item.CarVariantID, CarPhotoStudio.eRenderCameras.MyCarsCameraSetup, delegate(bool success, Texture2D texture)
		{
			// The callback can arrive after the screen was removed. Unity's overloaded null check
			// on this skips the update for a destroyed screen.
			if (success && this != null)
			{
				CarSnapshot.gameObject.SetActive(true);
				CarSnapshot.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), CarSnapshot.rectTransform.pivot, 100f, 0u, SpriteMeshType.FullRect);
			}
		});
		Transform[] componentsInChildren = DefaultSpline.parent.GetComponentsInChildren<Transform>(true);
		// Picks the child named exactly after the track, then one named after the track minus its
		// last character, and finally DefaultSpline. For example, "TrackB" would fall back to
		// "Track". The search includes inactive children.
		Transform transform = componentsInChildren.FirstOrDefault((Transform x) => x.name == trackName) ?? componentsInChildren.FirstOrDefault((Transform x) => x.name == trackName.Substring(0, trackName.Length - 1)) ?? DefaultSpline;
		transform.gameObject.SetActive(true);
		Testdroid.DeferredAction(3f, RemoveScreen);
	}

	protected override void Update()
	{
		base.Update();
		// Keeps polling only until the first positive rating is found, then leaves the label
		// alone.
		if (LastKnownSessionRating <= 0f)
		{
			LastKnownSessionRating = SimpleSingleton<SessionManager>.Instance.SessionRating;
			if (LastKnownSessionRating > 0f)
			{
				SessionRating.text = "§" + SessionManager.FormatSessionRating(LastKnownSessionRating);
			}
		}
		DisplayTime += Time.deltaTime;
		if (DisplayTime >= 6f && !RemovalTriggered)
		{
			RemoveScreen();
		}
	}

	private void RemoveScreen()
	{
		// The wager screen is requested before this screen is removed, and the flag is set last.
		ScreenManager.NewScreen<WagerScreen>(false, true);
		ScreenManager.RemoveScreen(this);
		RemovalTriggered = true;
	}
}
