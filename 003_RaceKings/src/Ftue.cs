using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The first-time user experience: the onboarding flags, and the mentor's tooltips that point at parts of a screen.
public static class Ftue
{
	private const Topic LogTopic = Topic.FTUE;

	public static bool IsFlagSet(eOnboardingFlag flag)
	{
		return ProfileManager.PlayerProfile.IsOnboardingFlagSet(flag);
	}

	public static void SetFlag(eOnboardingFlag flag)
	{
		Info("Setting flag {0}", flag);
		ProfileManager.PlayerProfile.SetOnboardingFlag(flag);
	}

	// blanks the screen behind a run of tooltips
	public static IEnumerator BlankScreen(Func<IEnumerator> tooltips)
	{
		ScreenBlanker blanker = ScreenManager.ScreenBlanker;
		blanker.FadeVisible(true);
		yield return tooltips();
		blanker.UnHighlightAll();
	}

	// a message on |target| that holds everything up until it is tapped
	public static IEnumerator TooltipBlock(string loctag, Component target)
	{
		bool tapped = false;
		ObjectHighlight.Data data = new ObjectHighlight.Data(target.gameObject, loctag)
		{
			BoxType = MessageBoxType.Mentor,
			OnClick = () => tapped = true,
		};
		Info("Tooltip {0} on {1}", loctag, target.name);
		ObjectHighlight highlight = ScreenManager.ScreenBlanker.HighlightObject(data);
		while (!tapped)
		{
			yield return null;
		}
		AudioManager.PlaySfx(SFX.UI.Select);
		ScreenManager.ScreenBlanker.UnHighlight(highlight);
	}

	public static IEnumerator TooltipBlockUntil(string loctag, Component target, Func<bool> completionTest)
	{
		return TooltipBlockUntil(loctag, target, Vector2.zero, completionTest);
	}

	// a message on |target| with everything else blanked out, until |completionTest| passes (e.g. the target was used)
	public static IEnumerator TooltipBlockUntil(string loctag, Component target, Vector2 offset, Func<bool> completionTest, float? forceArrowPosition = null)
	{
		ObjectHighlight.Data data = new ObjectHighlight.Data(target.gameObject, loctag)
		{
			BoxType = MessageBoxType.Mentor,
			Offset = offset,
			ForceArrowPosition = forceArrowPosition,
		};
		Info("Tooltip {0} on {1} until done", loctag, target.name);
		ObjectHighlight highlight = ScreenManager.ScreenBlanker.HighlightObject(data);
		while (!completionTest())
		{
			yield return null;
		}
		ScreenManager.ScreenBlanker.UnHighlight(highlight);
	}

	// a message on |target| that leaves the rest of the screen usable, until |completionTest| passes
	public static IEnumerator TooltipShowUntil(string loctag, Component target, Vector2 offset, Func<bool> completionTest, float? forceArrowPosition = null)
	{
		ObjectHighlight.Data data = new ObjectHighlight.Data(target.gameObject, loctag)
		{
			BoxType = MessageBoxType.Mentor,
			Offset = offset,
			ForceArrowPosition = forceArrowPosition,
		};
		Info("Tooltip {0} on {1} shown until done", loctag, target.name);
		ObjectHighlight highlight = new ObjectHighlight(data, ScreenManager.ScreenBlanker.Canvas);
		while (!completionTest())
		{
			yield return null;
		}
		highlight.Destroy();
	}

	public static void Info(string format, params object[] args)
	{
		Debug.Log(LogTopic, format, args);
	}
}

// One step of the hub screen's FTUE: until |Flag| is set (by the screen it leads to), and when |Condition| holds,
// the mentor's |Dialog| then a message at |MessageTarget|.
public class FtueAction
{
	public eOnboardingFlag Flag;
	public Func<bool> Condition;
	public FtueDialog Dialog;
	public string MessageText;
	public string AnalyticsMessageText;
	public eHubTarget MessageTarget;
	public Vector2 MessageTargetOffset;
}

// The hub screen's FTUE steps, in order.
public static class HubFtue
{
	public static IEnumerable<FtueAction> Actions
	{
		get { return AllActions; }
	}

	private static readonly FtueAction[] AllActions =
	{
		new FtueAction
		{
			Flag = eOnboardingFlag.RankScreenExplained,
			Condition = () => Ftue.IsFlagSet(eOnboardingFlag.PlayedFirstRace),
			MessageText = "TEXT_FTUE_HUBSCREEN_RANK",
			AnalyticsMessageText = "TEXT_FTUE_HUBSCREEN_RANK",
			MessageTarget = eHubTarget.RankButton,
		},
		new FtueAction
		{
			Flag = eOnboardingFlag.LeaderboardExplained,
			Condition = () => Ftue.IsFlagSet(eOnboardingFlag.WonGoal),
			MessageText = "TEXT_FTUE_HUBSCREEN_GOALS",
			AnalyticsMessageText = "TEXT_FTUE_HUBSCREEN_GOALS",
			MessageTarget = eHubTarget.GoalsButton,
		},
		new FtueAction
		{
			Flag = eOnboardingFlag.TeamsScreenSeen,
			Condition = () => Ftue.IsFlagSet(eOnboardingFlag.EventFeedEnabled),
			MessageText = "TEXT_FTUE_HUBSCREEN_TEAMS",
			AnalyticsMessageText = "TEXT_FTUE_HUBSCREEN_TEAMS",
			MessageTarget = eHubTarget.TeamsButton,
		},
	};
}
