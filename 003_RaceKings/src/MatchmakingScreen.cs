/*
 * Drives the matchmaking wait screen. Start stops bundle downloads, fills in the session rating, a
 * rotating subtitle and the player's rank icon, stars, pips and three objective tiles, and hides
 * the cancel button. Update cycles the subtitle on a timer and, after the map intro, flags the
 * frame where the looping matchmaking animation wraps back to its start. Cancelling requires the
 * hub at the bottom of the screen stack, leaves the race and removes this screen and any
 * WagerScreen. OnDestroy replays transition triggers on WagerScreens left on the stack.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MatchmakingScreen : UIScreen
{
	[Header("Matchmaking Screen")]
	[SerializeField] private ParticleSystem AvatarParticles = null;
	[SerializeField] private Button CancelButton = null;
	[SerializeField] private Text SessionRating = null;
	[SerializeField] private Text EdgeRating = null;
	//Wager
	[SerializeField] private Image Blanker = null;
	/// <summary>
	/// Seconds between subtitle changes, counted from StartTime, which is reset on each change.
	/// </summary>
	[SerializeField] private float SubtitleUpdateInterval = 6f;
	[SerializeField] private Text SubtitleText = null;
	private float LastMatchmakingAnimTime;
	private float StartTime;
	private int CurrentSubtitle;
	/// <summary>
	/// Six slots, filled in Start from keys TEXT_MATCHMAKING_SCREEN_SUBTITLE_0 to _5; Update steps
	/// through them by index.
	/// </summary>
	private string[] SubText = new string[6] {"", "", "", "", "", ""};

	[Header("Rank Shizz")]
	[SerializeField] private Image RankImage = null;
	[SerializeField] private float RankImageScale = 0.6f;
	[SerializeField] private Text RankText = null;
	[SerializeField] private Image[] RankPips = null;
	[SerializeField] private Image[] RankStars = null;
	[SerializeField] private GameObject[] RankObjectiveParents = null;
	[SerializeField] private GameObject RankObjectivePrefab = null;

	public bool MapIntroFinished { get; private set; }
	public bool MatchmakingAnimInterruptable { get; private set; }
	public bool FoundMatchAnimFinished { get; private set; }

	public Color BlankerColour
	{
		get { return Blanker.color; }
	}

	protected override void Start()
	{
		base.Start();

		//Cancel existing bundle downloads
		BundleManager.StopDownloads();

		//Show rating
        SessionRating.text = Language.Format("TEXT_MATCHMAKING_SCREEN_SESSION_RATING", SessionManager.SessionRatingText() + Language.Get("TEXT_SECONDS_ABBREVIATION"));
        EdgeRating.text = SessionManager.SessionEdgeText();

		//Wager
		StartTime = Time.time;
		// The integer Random.Range excludes its upper bound, so the first subtitle is any index
		// from 0 to 5.
		CurrentSubtitle = Random.Range(0, SubText.Length);
		for (int i = 0; i < SubText.Length; ++i)
		{
			SubText[i] = Language.Get("TEXT_MATCHMAKING_SCREEN_SUBTITLE_" + i);
		}
		SubtitleText.text = SubText[CurrentSubtitle];

		AvatarParticles.Stop();
		HubCamera.EnableCamera(false);
		DisableCancelButton();

		PlayerRank Rank = ProfileManager.PlayerProfile.Rank;
		// Rank is 1-based, so rank 1 uses icon index 0.
		Sprite RankSprite = RankAssets.Instance.RankIcons[Rank.Rank - 1];
		RankImage.sprite = RankSprite;
		RankImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, RankSprite.texture.width * RankImageScale);
		RankImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, RankSprite.texture.height * RankImageScale);
		RankText.text = Language.Get("TEXT_RANK_NAME_" + Rank.Rank);

		// Only at rank 9, stage 3 with all prizes collected do all stars show filled; otherwise
		// just the stars before the current stage are filled.
		bool IsAtTopRank = (Rank.Rank == 9 && Rank.Stage == 3 && RankManager.AllPrizesCollected());
		for (int i = 0; i < RankStars.Length; ++i)
		{
			RankStars[i].sprite = ((i < Rank.Stage - 1) || IsAtTopRank) ? RankAssets.Instance.RankStar : RankAssets.Instance.RankStarEmpty;
		}

		// Each finished stage counts three pips, plus objectives done in the current stage. For
		// example, stage 2 with one objective gives 4 filled pips: three of the first sprite and
		// one of the second.
		int NumPipsFilled = (Rank.Stage - 1) * 3 + RankManager.NumObjectivesAchieved();
		for (int pip = 0; pip < RankPips.Length; ++pip)
		{
			if (pip < NumPipsFilled)
			{
				// Pips are grouped in threes: indices 0–2, 3–5 and 6 onward each get their own
				// sprite.
				if (pip < 3)
				{
					RankPips[pip].sprite = RankAssets.Instance.RankPip1;
				}
				else if (pip < 6)
				{
					RankPips[pip].sprite = RankAssets.Instance.RankPip2;
				}
				else
				{
					RankPips[pip].sprite = RankAssets.Instance.RankPip3;
				}
			}
			else
			{
				RankPips[pip].sprite = RankAssets.Instance.RankPipEmpty;
			}
		}

		//Rank objectives
		List<BaseRankObjective> Objectives = RankManager.GetCurrentRankData().Objectives;
		// Exactly three tiles are created, so the current rank needs at least three objectives and
		// three parent slots.
		for (int LocalIndex = 0; LocalIndex < 3; ++LocalIndex)
		{
			GameObject ObjectiveGO = Instantiate(RankObjectivePrefab);
			RankScreen_Target Target = ObjectiveGO.GetComponent<RankScreen_Target>();
			Target.Init(LocalIndex, Objectives[LocalIndex]);
			// Passing false keeps the prefab's local layout under the new parent rather than its
			// world position.
			ObjectiveGO.transform.SetParent(RankObjectiveParents[LocalIndex].transform, false);
		}
	}

	protected override void Update()
	{
		base.Update();

		if (MapIntroFinished)
		{
			// Only the fractional part is used, so each loop of the animation maps into 0 to 1.
			float NormalizedTime = GetNormalizedAnimationTime() % 1f;
			// True only on the frame where time wraps past the loop end, e.g. 0.96 then 0.03. On
			// the next frame, 0.03 then 0.07, it is false again.
			MatchmakingAnimInterruptable = NormalizedTime < 0.5f && LastMatchmakingAnimTime > 0.5f;
			LastMatchmakingAnimTime = NormalizedTime;
		}

		//wager
		if (Time.time - StartTime > SubtitleUpdateInterval)
		{
			// Wraps from index 5 back to 0.
			CurrentSubtitle = (CurrentSubtitle + 1) % SubText.Length;
			SubtitleText.text = SubText[CurrentSubtitle];
			StartTime = Time.time;
		}
	}

	/// <summary>
	/// Shows the cancel button and returns a GenericGuard built on DisableCancelButton.
	/// </summary>
	public System.IDisposable EnableCancelButton()
	{
		CancelButton.gameObject.SetActive(true);
		return new GenericGuard(DisableCancelButton);
	}

	void DisableCancelButton()
	{
		// Unity's overloaded equality makes this false once the component is destroyed, so a late
		// call through the guard does nothing.
		if (this != null)
		{
			CancelButton.gameObject.SetActive(false);
		}
	}

	public override bool OnAndroidBackButtonPressed()
	{
		// When no cancel is offered, the back press is reported as unhandled.
		if (!CancelButton.gameObject.activeInHierarchy)
			return false;

		DisableCancelButton();
		return CancelMatchmakingAndReturnToHub();
	}

	public void UI_Cancel()
	{
		DisableCancelButton();
		if (CancelMatchmakingAndReturnToHub())
		{
			AudioManager.PlaySfx(SFX.UI.Back);
		}
	}

	bool CancelMatchmakingAndReturnToHub()
	{
		// If the bottom screen isn't the hub, nothing is left or removed and false is returned.
		UIScreen HubScreen = ScreenManager.ScreenStack[0];
		if (!(HubScreen is HubScreen))
		{
			Debug.LogError(Topic.Game, "Expected HubScreen to be at the bottom of the screen stack, not {0}", HubScreen.GetType());
			return false;
		}

		NetworkManager.LeaveRace();

		AvatarParticles.Stop();

		// The race is left first, then any WagerScreen is removed, then this screen.
		ScreenManager.RemoveScreen<WagerScreen>(true);

		ScreenManager.RemoveScreen(this, true);
		return true;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		// loop through screen stack to reset arrays for next time
		foreach (UIScreen screen in ScreenManager.ScreenStack)
		{
			if (screen == null)
				continue;
			if (!(screen is WagerScreen))
				continue;

			Animator _animator = screen.GetComponent<Animator>();
			if (_animator != null)
			{
				_animator.SetTrigger("SM_TransitionIn");
			}

			WagerTile[] tiles = screen.gameObject.GetComponentsInChildren<WagerTile>(true);
			if (tiles != null)
			{
				foreach (WagerTile tile in tiles)
				{
					if (tile== null || tile.gameObject == null)
						continue;
					
					Animator tileAnim = tile.gameObject.GetComponent<Animator>();
					if (tileAnim != null)
					{
						tileAnim.SetTrigger("ArrayAnim");
					}
				}
			}
		}
	}

	public void StartMatchmakingAnim()
	{
		animator.SetTrigger("StartMatchmakingAnim");
		AvatarParticles.Play();
	}

	public void StartFoundMatchAnim()
	{
		animator.SetTrigger("StartFoundMatchAnim");
		AudioManager.PlaySfx(SFX.UI.MatchMakeSucces);
	}

	public void ANIM_MapIntroFinished()
	{
		// Until this is set, Update skips the interruptible check.
		MapIntroFinished = true;
	}
	public void ANIM_MapSessionScoreStart()
	{
		AudioManager.PlaySfx(SFX.UI.MessageAppear);
	}

	public void ANIM_MatchmakingAnimInterruptable()
	{

	}

	public void ANIM_MatchmakingAnimNotInterruptable()
	{

	}

	public void ANIM_FoundMatchAnimFinished()
	{
		// Never reset here, so it stays true for the life of this screen.
		FoundMatchAnimFinished = true;
	}
}
