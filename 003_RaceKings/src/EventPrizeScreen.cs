/*
 * Shows the player the prizes the prize manager left unawarded, one at a time, then syncs the
 * profile and closes. Start copies the prize list and the sync flags into static fields of the
 * subscreen class, and a coroutine walks the list. When a prize band holds a blueprint, the popup
 * text is filled and a car snapshot is requested before the subscreen initialises. The loop then
 * waits for the snapshot callback and for the popup to close. After the last prize the balance and
 * profile are synced, and team leaderboards are refreshed if cash was flagged.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;

public class EventPrizeScreen : UIScreen
{
	[SerializeField] private EventPrizeScreenSubscreen EventPrizeSubscreen;
	[SerializeField] private EventPrizeScreenSubscreen CrewPrizeSubscreen;
	private EventPrizeScreenSubscreen CurrentSubscreen;

	[Header( "Popup Parameters" )]
	[SerializeField] private GameObject PopupObject;
	[SerializeField] private Text PopupTitle;
	[SerializeField] private Text PopupBody;
	[SerializeField] private Text PopupBody2;
	[SerializeField] private Image CarPrizeGraphic;

	private List<EventPrize> Prizes;
	/// <summary>
	/// Cleared when a snapshot is requested and set by its callback whether or not rendering
	/// worked, so a failed render never stalls the loop.
	/// </summary>
	private bool CarSnapshotReady;

	public struct PrizeListEntry
	{
		public string PrizeText;
		public Sprite PrizeImage;
		public bool IsCarSnapshot;
	};

	public static string GetCountString( int count )
	{
		// Any count other than one, including zero, uses the plural format.
		return count != 1
			? Language.Format( "TEXT_GOALS_SCREEN_TIMES", count )
			: Language.Get( "TEXT_GOALS_SCREEN_1_TIME" );
	}

	protected override void Start()
	{
		base.Start();

		Prizes = EventPrizeManager.GetUnawardedPrizes();
		// The list and flags are read once here, so they reflect the manager's last completed
		// request.
		EventPrizeScreenSubscreen.DataToSync = EventPrizeManager.DataToSync;
		EventPrizeScreenSubscreen.CashAwarded = EventPrizeManager.CashAwarded;

		if ( Prizes != null && Prizes.Count > 0 ) {
			StartCoroutine( ShowPrizesLoop() );
		}
		else {
			Debug.LogWarning( "WAT. The prize screen was created but there are no prizes to award!" );
			// With no prizes the screen removes itself without syncing anything.
			UI_RemoveThisScreen();
		}
	}

	/// <summary>
	/// For the blueprint popup, the default button should be the only one.
	/// </summary>
	protected override void HandleKeyPresses()
	{
		base.HandleKeyPresses();
		if ( PopupObject.activeInHierarchy ) {
			// While the popup is shown, Return clicks the first Button found beneath it.
			PopupObject.GetComponentInChildren<Button>().ClickOnKey( KeyCode.Return );
		}
	}

	private void HideSubscreens()
	{
		CrewPrizeSubscreen.gameObject.SetActive( false );
		EventPrizeSubscreen.gameObject.SetActive( false );
	}

	IEnumerator ShowPrizesLoop()
	{
		for ( int i = 0; i < Prizes.Count; ++i ) {
			EventPrize prize = Prizes[i];

			HideSubscreens();

			// Team prizes use the crew subscreen; every other award type uses the event subscreen.
			CurrentSubscreen = prize.AwardType == "Team"
				? CrewPrizeSubscreen
				: EventPrizeSubscreen;
			CurrentSubscreen.gameObject.SetActive( true );

			// the only prize type that requires this popup
			PrizeBandPrize bp = null;
			// Only the first blueprint in a band gets a popup; any later ones are ignored here.
			foreach ( PrizeBandPrize tmp in prize.PrizeBand.Prizes ) {
				if ( tmp.PrizeTypeEnum == eRaceEventPrizeType.Blueprint ) {
					bp = tmp;
					break;
				}
			}

			if ( bp != null ) {
				// The snapshot request starts before Initialise, so rendering can proceed while
				// the subscreen is set up.
				PrepareBlueprintPrizePopup( bp );
			}

			SendEventPrizeScreenAnalytic( prize, i + 1 /* so it's human-readable */ );

			yield return CurrentSubscreen.Initialise( Prizes, i );

			if ( bp != null ) {
				while ( CarSnapshotReady == false ) {
					yield return null;
				}

				PopupObject.SetActive( true );

				// The popup must deactivate itself; the loop resumes only once it is inactive.
				while ( PopupObject.activeSelf == true ) {
					yield return null;
				}
			}
		}

		// Awarded and read - no need to show them again on next launch
		CurrencyManager.SynchroniseBalance();
		CoroutineHelper.StartCoroutine( ProfileManager.SynchroniseProfileWithServer( EventPrizeScreenSubscreen.DataToSync ) );

		if ( EventPrizeScreenSubscreen.CashAwarded == true ) {
			TeamManager.ForceMyTeamLeaderboardRequest();
			TeamManager.ForceTeamGlobalLeaderboardRequest();
		}

		ScreenManager.RemoveScreen( this, true );
	}

	private void PrepareBlueprintPrizePopup( PrizeBandPrize prize )
	{
		string carPrefab = string.Format( "{0} {1}", prize.LocalisedManufacturer, prize.LocalisedCarName );
		int blueprintCount = prize.BlueprintOrProPackCount;
		string variantID = prize.PrizeValue;

		int currentCount = blueprintCount;
		// Pieces already owned for this variant are added to the new ones: 3 won plus 7 owned
		// against 10 required gives 10, which shows the completed text.
		CarBlueprintData carAlreadyOwned = ProfileManager.PlayerProfile.BlueprintPieces.Find( x => x.CarVariant.CarVariantID == variantID );
		if ( carAlreadyOwned != null ) {
			currentCount += carAlreadyOwned.Pieces;
		}

		if ( currentCount >= prize.BlueprintPiecesRequired ) {
			PopupTitle.text = Language.Get( "TEXT_VAULT_SCREEN_BLUEPRINT_COMPLETED_TITLE" );
			PopupBody.text = Language.Format( "TEXT_VAULT_SCREEN_BLUEPRINT_COMPLETED_BODY", carPrefab );
			PopupBody2.text = string.Empty;
			AnalyticsManager.OnBlueprintWinComplete( variantID );
		}
		else {
			PopupTitle.text = Language.Format( "TEXT_VAULT_SCREEN_BLUEPRINT_WON_TITLE" ).ToUpper();
			// Singular wording is used for a count of one or less.
			PopupBody.text = blueprintCount > 1
				? Language.Format( "TEXT_VAULT_SCREEN_BLUEPRINTS_WON_BODY", blueprintCount, carPrefab )
				: Language.Format( "TEXT_VAULT_SCREEN_BLUEPRINT_WON_BODY",                  carPrefab );
			PopupBody2.text = Language.Format( "TEXT_VAULT_SCREEN_BLUEPRINTS_YOU_NOW_HAVE_N_PIECES", currentCount, prize.BlueprintPiecesRequired );
			AnalyticsManager.OnBlueprintWin( variantID );
		}

		CarSnapshotReady = false;
		// The graphic is shown and replaced only on success; on failure it keeps its previous
		// state.
		CarPhotoStudio.RequestSnapshot(
				CarPhotoStudio.eSnapshotSize.Medium,
				variantID,
				CarPhotoStudio.eRenderCameras.MyCarsCameraSetup,
				( bool success, Texture2D texture ) =>
		{
			CarSnapshotReady = true;
			if ( success == true ) {
				CarPrizeGraphic.gameObject.SetActive( true );
				// The sprite covers the whole texture and uses the image's own pivot.
				CarPrizeGraphic.sprite = Sprite.Create( texture, new Rect( 0, 0, texture.width, texture.height ), CarPrizeGraphic.rectTransform.pivot );
			}
		} );
	}

	private void SendEventPrizeScreenAnalytic( EventPrize eventPrize, int prizeNumber )
	{
		string prizeString = string.Empty;
		for ( int i = 0; i < eventPrize.PrizeBand.Prizes.Count; ++i ) {
			PrizeBandPrize bandPrize = eventPrize.PrizeBand.Prizes[i];
			if ( i != 0 ) {
				prizeString += ", ";
			}
			// Each prize's ToString is wrapped in braces and comma-separated, so two prizes give
			// "{a}, {b}".
			prizeString += "{" + bandPrize + "}";
		}

		AnalyticsManager.OnEventPrizeScreen( prizeNumber, eventPrize.EventName, prizeString );
	}
}
