/*
 * Drives the knockout slam screen through a chain of coroutines. Start picks InitialiseSlam for a
 * fresh slam, or ContinueSlam when returning from a race. These coroutines join or fake the slam,
 * fill name slots from the round's matches, wait for results, animate winners and losers, and
 * either connect to the next opponent, take a bye, finish with prizes or leave for the garage.
 * Each match owns two adjacent slots, at indices 2i and 2i+1. The waiting fields feed a dot
 * animation in Update that ActivateWaitingMessage starts and DeactivateWaitingMessage stops. When
 * WantToPlayOnline is false, fake entries and random short waits replace the network.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class SlamScreen : UIScreen
{
	/// <summary>
	/// Holds a pair of positions while NextRaceTransitionIn reassigns winners to compacted slots.
	/// </summary>
	private struct Positions
	{
		public Vector3 OnScreenPosition;

		public Vector3 OffScreenPosition;
	}

	/// <summary>
	/// A reference holder, because coroutines cannot return values. EvaluateRound writes
	/// ReceivedBye into it for the caller to read afterward.
	/// </summary>
	private class RoundEvaluation
	{
		public bool ReceivedBye;
	}

	public GameObject SlamSlotContainer;

	public Text ScreenText;

	public Color DisabledColor;

	public Color EnabledColor;

	public Color LostRaceColor;

	public Color WonRaceColor;

	public List<SlamSlot> SlamSlots = new List<SlamSlot>();

	/// <summary>
	/// Seconds between each added dot of the waiting animation.
	/// </summary>
	public float WaitingIncrement = 0.3f;

	private bool Waiting;

	private float Timer;

	/// <summary>
	/// The base text of the waiting animation. Dots are appended to it and reset back to it.
	/// </summary>
	private string WaitingMessage = string.Empty;

	/// <summary>
	/// When false, the slam is played against fake entries and every network wait becomes a short
	/// random delay.
	/// </summary>
	public static bool WantToPlayOnline = true;

	private GameObject SlamslotResource;

	protected override void Awake()
	{
		base.Awake();
		// The slot prefab is loaded from Resources. If it is missing, the display is not set up at
		// all.
		if (SlamslotResource == null)
		{
			SlamslotResource = Resources.Load<GameObject>("Screens/SlamScreen/SlamSlot");
		}
		if (SlamslotResource == null)
		{
			Debug.LogError(Topic.Multiplayer, "Failed to load resource \"SlamSlot\"");
		}
		else
		{
			DeactivateWaitingMessage(string.Empty);
			SetupInitialDisplay();
		}
	}

	protected override void Start()
	{
		base.Start();
		// A return from a race resumes the bracket; otherwise a new slam is joined.
		if (SlamManager.HasReturnedFromRace)
		{
			StartCoroutine(ContinueSlam());
		}
		else
		{
			StartCoroutine(InitialiseSlam());
		}
	}

	protected override void Update()
	{
		base.Update();
		if (!Waiting)
		{
			return;
		}
		// Example with the message "Waiting": every 0.3 s a dot is added. Once the text reaches
		// "Waiting...." (four dots, past the message length plus three), it resets to "Waiting".
		Timer += Time.deltaTime;
		if (Timer >= WaitingIncrement)
		{
			// Subtracting keeps any leftover time rather than dropping it, so the cadence stays
			// steady.
			Timer -= WaitingIncrement;
			Text screenText = ScreenText;
			screenText.text += ".";
			if (ScreenText.text.Length > WaitingMessage.Length + "...".Length)
			{
				ScreenText.text = WaitingMessage;
			}
		}
	}

	private void SetupInitialDisplay()
	{
		// Before the slam starts, every slot shows placeholders in the disabled colour. Slots past
		// the event's partition size are hidden.
		if (!SlamManager.HasSlamStarted())
		{
			ActivateWaitingMessage("Waiting for players");
			for (int i = 0; i < SlamSlots.Count; i++)
			{
				SlamSlots[i].NameText.text = "???";
				SlamSlots[i].NameBackground.color = DisabledColor;
				SlamSlots[i].TimeText.text = string.Empty;
				SlamSlots[i].TimeBackground.color = DisabledColor;
				if (i >= RaceEventManager.CurrentRaceEvent.PartitionSize)
				{
					SlamSlots[i].gameObject.SetActive(false);
				}
			}
		}
		else
		{
			StartCoroutine(PopulateContendersList());
		}
	}

	/// <summary>
	/// Joins the slam online (or creates fake entries), shows the contenders, connects to the first
	/// opponent, and then handles the result.
	/// </summary>
	private IEnumerator InitialiseSlam()
	{
		SlamManager.SlamQueryResult queryResult = new SlamManager.SlamQueryResult();
		RaceEvent currentEvent = RaceEventManager.CurrentRaceEvent;
		RaceEventTrackData currentTrack = SimpleSingleton<SessionManager>.Instance.CurrentTrackData(currentEvent);
		RaceInfo.CurrentTrackData = currentTrack;
		RaceCriteria raceCriteria = new RaceCriteria(0, currentEvent.EventName, currentTrack.TrackName, currentTrack.Laps);
		if (WantToPlayOnline)
		{
			yield return StartCoroutine(SlamManager.JoinSlam(this, raceCriteria, queryResult));
			// Any non-zero query result counts as a failure to join, and the player is sent back
			// to the garage.
			if ((SlamManager.eQueryResult)queryResult != 0)
			{
				yield return StartCoroutine(BackToGarage());
				yield break;
			}
		}
		else
		{
			SlamManager.CreateFakeEntries();
			yield return new WaitForSeconds(1.5f);
		}
		yield return StartCoroutine(PopulateContendersList());
		DeactivateWaitingMessage("Found Players");
		yield return new WaitForSeconds(2f);
		ActivateWaitingMessage("Connecting to opponent");
		// StartSlam fills queryResult, which ProcessQueryResult then inspects.
		yield return StartCoroutine(SlamManager.StartSlam(this, raceCriteria, queryResult));
		DeactivateWaitingMessage();
		yield return StartCoroutine(ProcessQueryResult(queryResult));
	}

	/// <summary>
	/// Runs after a race. A player without a bye who lost leaves through FinishSlam. Otherwise the
	/// screen waits for the whole round, shows results, animates winners forward, and either
	/// finishes on the final round or starts the next round's match or bye.
	/// </summary>
	private IEnumerator ContinueSlam()
	{
		RoundEvaluation evaluation = new RoundEvaluation();
		yield return StartCoroutine(EvaluateRound(SlamManager.GetCurrentRoundNumber(), evaluation));
		if (!evaluation.ReceivedBye && !SlamManager.PlayerWonRaceInRound(SlamManager.GetCurrentRoundNumber()))
		{
			yield return StartCoroutine(FinishSlam());
			yield break;
		}
		// The round is read again here, after EvaluateRound may have waited for match results.
		int currentRound = SlamManager.GetCurrentRoundNumber();
		yield return StartCoroutine(WaitForRoundResults(currentRound));
		yield return StartCoroutine(ShowResults(currentRound));
		SlamManager.SlamQueryResult queryResult = new SlamManager.SlamQueryResult();
		RaceCriteria raceCriteria = new RaceCriteria(0, RaceEventManager.CurrentRaceEventBase.EventName, RaceInfo.CurrentTrackData.TrackName, RaceInfo.CurrentTrackData.Laps);
		yield return StartCoroutine(NextRaceTransitionOut());
		if (SlamManager.IsFinalRound(currentRound))
		{
			yield return StartCoroutine(FinishSlam());
			yield break;
		}
		if (WantToPlayOnline)
		{
			// Offline, the round number is not advanced here.
			SlamManager.AdvanceRound();
		}
		yield return StartCoroutine(NextRaceTransitionIn());
		evaluation = new RoundEvaluation();
		yield return StartCoroutine(EvaluateRound(SlamManager.GetCurrentRoundNumber(), evaluation));
		if (evaluation.ReceivedBye)
		{
			yield return StartCoroutine(ProcessBye());
			yield break;
		}
		ActivateWaitingMessage("Connecting to opponent");
		yield return StartCoroutine(SlamManager.StartSlam(this, raceCriteria, queryResult));
		yield return StartCoroutine(ProcessQueryResult(queryResult));
	}

	/// <summary>
	/// A zero result leaves the coroutine with nothing to do. On timeout or failure, a message is
	/// shown for 2 s and the screen waits for match results. It then continues through a bye, or
	/// otherwise returns to the garage.
	/// </summary>
	private IEnumerator ProcessQueryResult(SlamManager.SlamQueryResult queryResult)
	{
		if ((SlamManager.eQueryResult)queryResult != 0)
		{
			if (queryResult == SlamManager.eQueryResult.Timeout || queryResult == SlamManager.eQueryResult.TimeoutNoAI)
			{
				DeactivateWaitingMessage("T/O connecting to opponent");
				yield return new WaitForSeconds(2f);
			}
			else if (queryResult == SlamManager.eQueryResult.Failure)
			{
				DeactivateWaitingMessage("Failed to connect to opponent");
				yield return new WaitForSeconds(2f);
			}
			yield return StartCoroutine(WaitForMatchResults(SlamManager.GetCurrentRoundNumber()));
			RoundEvaluation evaluation = new RoundEvaluation();
			yield return StartCoroutine(EvaluateRound(SlamManager.GetCurrentRoundNumber(), evaluation));
			if (evaluation.ReceivedBye)
			{
				yield return StartCoroutine(ProcessBye());
			}
			else
			{
				yield return StartCoroutine(BackToGarage());
			}
		}
	}

	private IEnumerator ProcessBye()
	{
		DeactivateWaitingMessage("Bye to next round");
		yield return new WaitForSeconds(3f);
		if (SlamManager.IsFinalRound(SlamManager.GetCurrentRoundNumber()))
		{
			yield return StartCoroutine(FinishSlam());
		}
		else
		{
			// Started without yielding, so ProcessBye ends while ContinueSlam runs on by itself.
			StartCoroutine(ContinueSlam());
		}
	}

	/// <summary>
	/// Online, this polls the round-finished flag each frame for at most 30 s. The flag is cleared
	/// afterward even on timeout, so the next round waits for a fresh message. The round argument
	/// is not read.
	/// </summary>
	private IEnumerator WaitForRoundResults(int round)
	{
		ActivateWaitingMessage("Waiting for results");
		if (WantToPlayOnline)
		{
			float timer = 0f;
			float wait = 30f;
			while (!SlamManager.SlamRoundFinishedMessageReceived && timer < wait)
			{
				timer += Time.deltaTime;
				yield return null;
			}
			// Clearing here means a timed-out wait does not leave the next round's check already
			// satisfied.
			SlamManager.SlamRoundFinishedMessageReceived = false;
		}
		else
		{
			float randomWait = UnityEngine.Random.Range(0.5f, 2f);
			yield return new WaitForSeconds(randomWait);
			// Offline, the next round's fake entries are produced after a 0.5–2 s delay.
			SlamManager.UpdateNextRoundFakeEntries();
		}
		DeactivateWaitingMessage();
	}

	private IEnumerator WaitForMatchResults(int round)
	{
		ActivateWaitingMessage("Waiting for server response");
		if (WantToPlayOnline)
		{
			float timer = 0f;
			float wait = 30f;
			while (!SlamManager.MatchFinishedMessageReceived && timer < wait)
			{
				timer += Time.deltaTime;
				yield return null;
			}
			SlamManager.MatchFinishedMessageReceived = false;
			// RaceError is cleared together with the flag once the match wait ends.
			SlamManager.RaceError = false;
		}
		else
		{
			float randomWait = UnityEngine.Random.Range(0.5f, 2f);
			yield return new WaitForSeconds(randomWait);
		}
		DeactivateWaitingMessage();
	}

	/// <summary>
	/// Writes each contender's result into its slot: NO SHOW for a missing contender, FS for a
	/// false start, DNF for a negative time, or else the time to three decimals. A contender wins
	/// only when its GSID equals the winner's. Match 2, for example, fills slots 4 and 5. The
	/// backgrounds then fade from the enabled colour to win or loss colours over 1 s, and the
	/// results stay up for 4 s.
	/// </summary>
	private IEnumerator ShowResults(int round)
	{
		DeactivateWaitingMessage("Results are in");
		List<MatchData> matches = SlamManager.GetMatchesForRound(round);
		float timer = 0f;
		for (int i = 0; i < matches.Count; i++)
		{
			if (matches[i].Contender1 == null)
			{
				SlamSlots[i * 2].IsAWinner = false;
				SlamSlots[i * 2].TimeText.text = "NO SHOW";
			}
			else
			{
				SlamSlots[i * 2].IsAWinner = matches[i].Winner != null && matches[i].Winner.GSID == matches[i].Contender1.GSID;
				if (matches[i].Contender1.FalseStarted)
				{
					SlamSlots[i * 2].TimeText.text = "FS";
				}
				else
				{
					SlamSlots[i * 2].TimeText.text = ((!(matches[i].Contender1.Time >= 0f)) ? "DNF" : matches[i].Contender1.Time.ToString("F3"));
				}
			}
			if (matches[i].Contender2 == null)
			{
				SlamSlots[i * 2 + 1].IsAWinner = false;
				SlamSlots[i * 2 + 1].TimeText.text = "NO SHOW";
			}
			else
			{
				SlamSlots[i * 2 + 1].IsAWinner = matches[i].Winner != null && matches[i].Winner.GSID == matches[i].Contender2.GSID;
				if (matches[i].Contender2.FalseStarted)
				{
					SlamSlots[i * 2 + 1].TimeText.text = "FS";
				}
				else
				{
					SlamSlots[i * 2 + 1].TimeText.text = ((!(matches[i].Contender2.Time >= 0f)) ? "DNF" : matches[i].Contender2.Time.ToString("F3"));
				}
			}
		}
		while (timer < 1f)
		{
			timer += Time.deltaTime;
			// Clamping makes the final frame land exactly on delta 1, so the colours end on their
			// targets.
			timer = Mathf.Min(timer, 1f);
			float delta = timer / 1f;
			for (int i = 0; i < SlamSlots.Count; i++)
			{
				SlamSlots[i].NameBackground.color = Color.Lerp(EnabledColor, (!SlamSlots[i].IsAWinner) ? LostRaceColor : WonRaceColor, delta);
				SlamSlots[i].TimeBackground.color = Color.Lerp(EnabledColor, (!SlamSlots[i].IsAWinner) ? LostRaceColor : WonRaceColor, delta);
			}
			yield return null;
		}
		yield return new WaitForSeconds(4f);
	}

	/// <summary>
	/// First fades the losers' backgrounds and text to clear over 0.5 s. It then records every
	/// slot's current position and slides the winners 800 units left over another 0.5 s.
	/// </summary>
	private IEnumerator NextRaceTransitionOut()
	{
		float timer = 0f;
		while (timer < 0.5f)
		{
			timer += Time.deltaTime;
			timer = Mathf.Min(timer, 0.5f);
			float delta = timer / 0.5f;
			for (int i = 0; i < SlamSlots.Count; i++)
			{
				if (!SlamSlots[i].IsAWinner)
				{
					SlamSlots[i].NameBackground.color = Color.Lerp(LostRaceColor, Color.clear, delta);
					SlamSlots[i].TimeBackground.color = Color.Lerp(LostRaceColor, Color.clear, delta);
					SlamSlots[i].NameText.color = Color.Lerp(Color.black, Color.clear, delta);
					SlamSlots[i].TimeText.color = Color.Lerp(Color.black, Color.clear, delta);
				}
			}
			yield return null;
		}
		for (int i = 0; i < SlamSlots.Count; i++)
		{
			// These are recorded after the fade, so NextRaceTransitionIn can bring winners back
			// into these positions.
			SlamSlots[i].OnScreenPosition = SlamSlots[i].gameObject.GetComponent<RectTransform>().position;
			SlamSlots[i].OffScreenPosition = SlamSlots[i].OnScreenPosition - new Vector3(800f, 0f, 0f);
		}
		timer = 0f;
		while (timer < 0.5f)
		{
			timer += Time.deltaTime;
			timer = Mathf.Min(timer, 0.5f);
			float delta = timer / 0.5f;
			for (int i = 0; i < SlamSlots.Count; i++)
			{
				if (SlamSlots[i].IsAWinner)
				{
					SlamSlots[i].gameObject.GetComponent<RectTransform>().position = Vector3.Lerp(SlamSlots[i].OnScreenPosition, SlamSlots[i].OffScreenPosition, delta);
				}
			}
			yield return null;
		}
	}

	/// <summary>
	/// Winners are given, in order, the saved positions of the first N slots. For example, winners
	/// in slots 1, 3 and 6 take the positions of slots 0, 1 and 2. They then slide in from 800
	/// units left over 0.5 s, and the screen holds for 2 s.
	/// </summary>
	private IEnumerator NextRaceTransitionIn()
	{
		ScreenText.text = $"ROUND #{SlamManager.GetCurrentRoundNumber()}";
		int counter = 0;
		List<Positions> tempPos = new List<Positions>();
		for (int i = 0; i < SlamSlots.Count; i++)
		{
			if (SlamSlots[i].IsAWinner)
			{
				Positions item = default(Positions);
				// The position is taken from SlamSlots[counter], not [i]. This index is what
				// compacts winners toward the top.
				item.OffScreenPosition = SlamSlots[counter].OffScreenPosition;
				item.OnScreenPosition = SlamSlots[counter].OnScreenPosition;
				tempPos.Add(item);
				counter++;
			}
		}
		counter = 0;
		for (int i = 0; i < SlamSlots.Count; i++)
		{
			if (SlamSlots[i].IsAWinner)
			{
				SlamSlots[i].OffScreenPosition = tempPos[counter].OffScreenPosition;
				SlamSlots[i].OnScreenPosition = tempPos[counter].OnScreenPosition;
				SlamSlots[i].NameBackground.color = EnabledColor;
				SlamSlots[i].TimeBackground.color = EnabledColor;
				SlamSlots[i].TimeText.text = string.Empty;
				counter++;
			}
		}
		float timer = 0f;
		while (timer < 0.5f)
		{
			timer += Time.deltaTime;
			timer = Mathf.Min(timer, 0.5f);
			float delta = timer / 0.5f;
			for (int i = 0; i < SlamSlots.Count; i++)
			{
				if (SlamSlots[i].IsAWinner)
				{
					SlamSlots[i].gameObject.GetComponent<RectTransform>().position = Vector3.Lerp(SlamSlots[i].OffScreenPosition, SlamSlots[i].OnScreenPosition, delta);
				}
			}
			yield return null;
		}
		yield return new WaitForSeconds(2f);
	}

	/// <summary>
	/// Online, this first waits for match results if a race error was flagged, then records whether
	/// the player has a bye in the given round. Offline, ReceivedBye stays false.
	/// </summary>
	private IEnumerator EvaluateRound(int round, RoundEvaluation evaluation)
	{
		if (WantToPlayOnline)
		{
			if (SlamManager.RaceError)
			{
				yield return StartCoroutine(WaitForMatchResults(SlamManager.GetCurrentRoundNumber()));
			}
			evaluation.ReceivedBye = SlamManager.ReceivedByeForRound(round);
		}
	}

	private IEnumerator FinishSlam()
	{
		for (int i = 0; i < SlamSlots.Count; i++)
		{
			SlamSlots[i].gameObject.SetActive(value: false);
		}
		// A win in the current round is reported as overall victory. Otherwise the player's slam
		// rank is shown.
		string message = ((!SlamManager.PlayerWonRaceInRound(SlamManager.GetCurrentRoundNumber())) ? string.Format("You came #{0}", SlamManager.GetPlayerRankInSlam()) : "You won!");
		DeactivateWaitingMessage(message);
		yield return new WaitForSeconds(3f);
		yield return StartCoroutine(AwardSlamPrizes());
		yield return StartCoroutine(BackToGarage());
	}

	/// <summary>
	/// Hides every slot, then shows two slots per match of the current round, with ??? for a
	/// missing contender. SlamSlots needs at least twice as many entries as there are matches.
	/// </summary>
	private IEnumerator PopulateContendersList()
	{
		for (int i = 0; i < SlamSlots.Count; i++)
		{
			SlamSlots[i].gameObject.SetActive(value: false);
		}
		List<MatchData> matches = SlamManager.GetMatchesForRound(SlamManager.GetCurrentRoundNumber());
		for (int i = 0; i < matches.Count; i++)
		{
			SlamSlots[i * 2].NameText.text = (matches[i].Contender1 == null) ? "???" : matches[i].Contender1.Name;
			SlamSlots[i * 2].NameBackground.color = EnabledColor;
			SlamSlots[i * 2].TimeBackground.color = EnabledColor;
			SlamSlots[i * 2].TimeText.text = string.Empty;
			SlamSlots[i * 2].gameObject.SetActive(value: true);
			SlamSlots[i * 2 + 1].NameText.text = (matches[i].Contender2 == null) ? "???" : matches[i].Contender2.Name;
			SlamSlots[i * 2 + 1].NameBackground.color = EnabledColor;
			SlamSlots[i * 2 + 1].TimeBackground.color = EnabledColor;
			SlamSlots[i * 2 + 1].TimeText.text = string.Empty;
			SlamSlots[i * 2 + 1].gameObject.SetActive(value: true);
		}
		yield break;
	}

	/// <summary>
	/// Shows an exit message for 2 s, resets this screen and the slam manager, and swaps itself for
	/// the hub screen. Online it also leaves the network race, and it loads the garage scene unless
	/// that scene is already loaded.
	/// </summary>
	private IEnumerator BackToGarage()
	{
		ScreenText.color = Color.white;
		DeactivateWaitingMessage("Exiting slam");
		yield return new WaitForSeconds(2f);
		Reset();
		SlamManager.Reset();
		ScreenManager.RemoveScreen(this);
		ScreenManager.NewScreen<HubScreen>(true, true);
		if (WantToPlayOnline)
		{
			NetworkManager.LeaveRace();
		}
		if (ApplicationExtension.loadedLevelName != "GarageScene")
		{
			ApplicationExtension.LoadLevel("GarageScene");
		}
	}

	private void Reset()
	{
		// Stops the dot animation and clears the text, and restarts its timer from zero.
		DeactivateWaitingMessage(string.Empty);
		Timer = 0f;
	}

	private void ActivateWaitingMessage(string message)
	{
		// Stores the message as the base the dot animation resets to.
		ScreenText.text = (WaitingMessage = message);
		Waiting = true;
	}

	/// <summary>
	/// A null message stops the animation but leaves any dots already shown. An empty string blanks
	/// the text.
	/// </summary>
	private void DeactivateWaitingMessage(string message = null)
	{
		Waiting = false;
		if (message != null)
		{
			ScreenText.text = message;
		}
	}
}
