/*
 * Builds the leaderboard for the current race event and controls the screen's back navigation and
 * onboarding tooltip. Start launches the Initialise coroutine, which queries the whole leaderboard
 * and falls back to the player's surrounding entries if that fails. Each returned entry is turned
 * into an assembler entry, with prize-band rows placed between ranks. If both queries fail, only
 * prize rows are shown. Other code can yield on WaitForInitialisation until the flag set at the
 * end of Initialise is true; ScreenMode decides whether the nav panel can be skipped and whether
 * back is allowed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardScreen : UIScreen
{
	public enum eMode
	{
		Standard,
		PostBetting
	}

	public eMode ScreenMode;

	[SerializeField]
	private LeaderboardAssembler Assembler;

	[SerializeField]
	private LeaderboardScreenHeader LeaderboardHeader;

	[SerializeField]
	private Text QueryingMessage;

	[SerializeField]
	private Text ErrorMessage;

	private RaceEventBase CurrentEvent;

	private bool InitialisationComplete;

	protected override void Start()
	{
		StartCoroutine(Initialise());
		base.Start();
		if (!Ftue.IsFlagSet(eOnboardingFlag.LeaderboardExplained))
		{
			StartCoroutine(DoFtue());
		}
		ScrollRect componentInChildren = GetComponentInChildren<ScrollRect>();
		if (componentInChildren != null)
		{
			// Scales whatever sensitivity the prefab's scroll rect already has, so scrolling moves
			// 16 times further per step.
			componentInChildren.scrollSensitivity *= 16f;
		}
		GetComponentInChildren<Scrollbar>().Select();
	}

	public override void Focused(bool nowFocused)
	{
		base.Focused(nowFocused);
		if (nowFocused)
		{
			SimpleSingleton<SessionManager>.Instance.Locked = false;
		}
		// The hub camera stays off while this screen has focus and is switched back on when focus
		// is lost.
		HubCamera.EnableCamera(!nowFocused);
	}

	public IEnumerator WaitForInitialisation()
	{
		// Polls once per frame. The flag is set on both the success and the no-event branches of
		// Initialise, so waiters are always released once it finishes.
		while (!InitialisationComplete)
		{
			yield return null;
		}
	}

	private IEnumerator Initialise()
	{
		// Guards against building the list twice if Initialise is started again.
		if (InitialisationComplete)
		{
			yield break;
		}
		if (SingletonBehaviour<LeaderboardManager>.Instance == null)
		{
			PersistentSingleton<LeaderboardManager>.Create();
		}
		if (RaceEventManager.CurrentRaceEventBase != null)
		{
			CurrentEvent = RaceEventManager.CurrentRaceEventBase;
			LeaderboardHeader.Initialise();
			WrappedValue<eLeaderboardQueryResult> result = new WrappedValue<eLeaderboardQueryResult>();
			// The query coroutine writes its outcome into the shared result wrapper, which is read
			// only after the yield completes.
			yield return StartCoroutine(SingletonBehaviour<LeaderboardManager>.Instance.QueryEntireLeaderboard(result, RaceEventManager.CurrentRaceEventBase));
			if ((eLeaderboardQueryResult)result == eLeaderboardQueryResult.Success)
			{
				AssembleLeaderboard();
			}
			else
			{
				yield return StartCoroutine(SingletonBehaviour<LeaderboardManager>.Instance.QueryAroundMe(result, RaceEventManager.CurrentRaceEventBase));
				if ((eLeaderboardQueryResult)result == eLeaderboardQueryResult.Success)
				{
					AssembleLeaderboard();
				}
				else
				{
					// Neither query succeeded, so the list holds prize rows only. Passing
					// PartitionSize + 1 as nextRank lets every shown band with a target up to
					// PartitionSize through.
					int topDownEntriesPlaced = 0;
					Assembler.EntryListClear();
					AddPrizeEntriesToLeaderboard(ref topDownEntriesPlaced, CurrentEvent.PartitionSize + 1);
					Assembler.AssembleLeaderboard();
				}
			}
		}
		else
		{
			Debug.LogError(Topic.UI, "No CurrentRaceEvent in LeaderboardScreen?! How did we get here?");
			QueryingMessage.gameObject.SetActive(value: false);
		}
		Testdroid.DeferredAction(3f, UI_RemoveThisScreen);
		if (ScreenMode == eMode.Standard)
		{
			SetNavPanel(eScreenNavPanel.Standard);
			NavbarHasBackButton = true;
		}
		else
		{
			SetNavPanel(eScreenNavPanel.Unskippable);
			NavbarHasBackButton = false;
		}
		InitialisationComplete = true;
	}

	private void AssembleLeaderboard()
	{
		QueryingMessage.gameObject.SetActive(value: false);
		// Needs both a known event and at least one entry. Otherwise the unavailable text is
		// shown, and the querying message is still hidden.
		if (SingletonBehaviour<LeaderboardManager>.Instance.HasEvent(CurrentEvent) && SingletonBehaviour<LeaderboardManager>.Instance.GetEntriesForEvent(CurrentEvent).Count > 0)
		{
			NavbarManager.Navbar.EventRank.Refresh(CurrentEvent);
			Assembler.EntryListClear();
			// Sorts bands by the numeric value of GoalTarget, so "5" comes before "10", unlike
			// string order. PopulateLeaderboard relies on this ascending order. A GoalTarget that
			// is not an integer makes int.Parse throw.
			CurrentEvent.TopPrizes.Sort((PrizeBand a, PrizeBand b) => int.Parse(a.GoalTarget).CompareTo(int.Parse(b.GoalTarget)));
			PopulateLeaderboard(CurrentEvent);
			Assembler.AssembleLeaderboard();
		}
		else
		{
			Debug.LogWarning(Topic.UI, "ARG; something went wrong when trying to assemble the leaderboard");
			ErrorMessage.text = Language.Get("TEXT_LEADERBOARD_UNAVAILABLE").ToUpperInvariant();
		}
	}

	private void PopulateLeaderboard(RaceEventBase raceEvent)
	{
		int topDownEntriesPlaced = 0;
		IList<LeaderboardEntry> entriesForEvent = SingletonBehaviour<LeaderboardManager>.Instance.GetEntriesForEvent(raceEvent);
		int count = entriesForEvent.Count;
		for (int i = 0; i < count; i++)
		{
			LeaderboardEntry leaderboardEntry = entriesForEvent[i];
			// nextRank is the rank of the following entry. The last entry uses PartitionSize, so
			// the remaining bands below it can still be placed after it.
			int nextRank = ((i + 1 >= entriesForEvent.Count) ? CurrentEvent.PartitionSize : entriesForEvent[i + 1].Rank);
			if (leaderboardEntry.UserID == ProfileManager.PlayerProfile.UserID)
			{
				// The local player's row uses the profile's name and rank rather than the values
				// in the leaderboard entry.
				AddEntry(LeaderboardAssembler.eEntryType.LocalPlayer, ProfileManager.PlayerProfile.UnfilteredPlayerName, leaderboardEntry.Rank.ToString(), leaderboardEntry.Value, null, leaderboardEntry.facebookId, ProfileManager.PlayerProfile.Rank.Rank, leaderboardEntry.TeamName, leaderboardEntry.LastSeasonTeamRank, leaderboardEntry.LastSeasonTotalEntries);
			}
			else
			{
				AddEntry(LeaderboardAssembler.eEntryType.Standard, leaderboardEntry.Name, leaderboardEntry.Rank.ToString(), leaderboardEntry.Value, null, leaderboardEntry.facebookId, leaderboardEntry.playerRank, leaderboardEntry.TeamName, leaderboardEntry.LastSeasonTeamRank, leaderboardEntry.LastSeasonTotalEntries);
			}
			AddPrizeEntriesToLeaderboard(ref topDownEntriesPlaced, nextRank);
		}
	}

	/// <summary>
	/// Adds prize rows for bands whose GoalTarget is below nextRank, continuing from
	/// topDownEntriesPlaced so that no band is added twice. Example with targets 1, 10 and 100,
	/// ranks 1, 5 and 50, and PartitionSize 1000: band 1 goes after rank 1 (5 &gt; 1), band 10
	/// after rank 5 (50 &gt; 10), and band 100 after rank 50 (1000 &gt; 100).
	/// </summary>
	private void AddPrizeEntriesToLeaderboard(ref int topDownEntriesPlaced, int nextRank)
	{
		int num = 0;
		for (int i = topDownEntriesPlaced; i < CurrentEvent.TopPrizes.Count; i++)
		{
			PrizeBand prizeBand = CurrentEvent.TopPrizes[i];
			if (nextRank > int.Parse(prizeBand.GoalTarget) && prizeBand.ShowInList)
			{
				PrizeBand prizeBand2 = prizeBand;
				AddEntry(LeaderboardAssembler.eEntryType.TopDown, string.Empty, string.Empty, 0f, prizeBand2);
				// Moves the starting index past this band for the next call. A hidden band before
				// it is passed over as well.
				topDownEntriesPlaced = i + 1;
				num++;
			}
		}
	}

	private void AddEntry(LeaderboardAssembler.eEntryType type, string entryName = "", string entryRank = "", float entryScore = 0f, PrizeBand prizeBand = null, string facebookId = null, int playerRank = -1, string teamName = null, int lastSeasonTeamRank = 0, int lastSeasonTotalEntries = 0)
	{
		// The float score is truncated to a long before it is formatted as soft currency, so
		// 1234.9 becomes 1234.
		LeaderboardAssembler.Entry item = new LeaderboardAssembler.Entry
		{
			Name = entryName,
			Place = entryRank,
			Score = Currency.Soft((long)entryScore),
			EntryType = type,
			PrizeBand = prizeBand,
			FacebookId = facebookId,
			PlayerRank = playerRank,
			TeamName = teamName,
			LastSeasonTeamRank = lastSeasonTeamRank,
			LastSeasonTotalEntries = lastSeasonTotalEntries
		};
		Assembler.EntryListAdd(item);
	}

	public override void OnBackButtonPressed()
	{
		ScreenManager.UnHighlightObject();
		ScreenManager.PopScreen(true);
	}

	public override bool OnAndroidBackButtonPressed()
	{
		// Only PostBetting mode handles the Android back press here. Standard mode returns false,
		// so the press is not consumed.
		if (ScreenMode == eMode.PostBetting)
		{
			OnBackButtonPressed();
			return true;
		}
		return false;
	}

	private IEnumerator DoFtue()
	{
		yield return ScreenManager.WaitForBlackScreenFadeToFinish();
		yield return new WaitForSeconds(0.5f);
		// The flag is set before the null check, so a failed attempt to show the tooltip is not
		// retried on a later visit.
		Ftue.SetFlag(eOnboardingFlag.LeaderboardExplained);
		if (Assembler.PlayerEntryTransform == null)
		{
			Debug.LogError(Topic.FTUE, "WAT: Couldn't show the leaderboard position FTUE popup because PlayerEntryTransform was null?! Skipping...");
			yield break;
		}
		yield return Ftue.BlankScreen(ShowTooltip);
		// After the tooltip, the second nav panel button is highlighted and clicked for the test
		// driver, if at least two buttons exist.
		if (CurrentNavPanel.NavPanelButtons.Length >= 2)
		{
			yield return new WaitForSeconds(0.5f);
			NavPanelButton navPanelButton = CurrentNavPanel.NavPanelButtons[1];
			ScreenManager.MakeAreaGlow(navPanelButton);
			Testdroid.ClickWhenPossible(navPanelButton);
		}
	}

	private IEnumerator ShowTooltip()
	{
		return Ftue.TooltipBlock("TEXT_FTUE_LEADERBOARD_YOUR_POSITION", Assembler.PlayerEntryTransform);
	}
}
