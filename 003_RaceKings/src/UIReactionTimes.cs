/*
 * Shows both racers' start reaction times and the difference between them once both are known. The
 * local time comes from SetReactionTimeAndSend, which also sends it as a 4-byte message unless the
 * opponent is a bot. The remote time comes from SetOpponentReactionTime or from
 * OnReadGameSparksStream parsing that message. Each source sets one bit in ReactionTimesSet.
 * Update waits until both bits are set, fills in the texts, starts the fade, then resets so the
 * next pair starts fresh.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

public class UIReactionTimes : MonoBehaviour
{
	[SerializeField]
	private Text		LeftPlayerReactionTimeText;
	[SerializeField]
	private Text		RightPlayerReactionTimeText;
	[SerializeField]
	private Text		ReactionTimeDifferenceText;
	[SerializeField]
	private Color		BetterReactionTimeColor	= Color.green;
	[SerializeField]
	private Color		EqualReactionTimeColor	= Color.white;
	[SerializeField]
	private Color		WorseReactionTimeColor	= Color.red;

	private CanvasGroup	CanvasGroup;

	private float		LocalPlayerReactionTime;
	private float		RemotePlayerReactionTime;

	/// <summary>
	/// Each buffer holds one float and is reused for every send or receive.
	/// </summary>
	private byte[]		WriteBytes;
	private byte[]		ReadBytes;

	/// <summary>
	/// Bit flags that record which of the two times have arrived; BothSet is the value Update waits
	/// for.
	/// </summary>
	[Flags]
	private enum ReactionState
	{
		NoneSet		= 0,
		PlayerSet	= (1 << 0),
		OpponentSet	= (1 << 1),
		BothSet		= (PlayerSet | OpponentSet),
	}

	private ReactionState	ReactionTimesSet;

	private void Awake()
	{
		CanvasGroup		= GetComponent<CanvasGroup>();

		ReadBytes		= new byte[4];
		WriteBytes		= new byte[4];

		// Starts with the panel hidden and both times unset.
		Clear();
	}

	private void Update()
	{
		if(ReactionTimesSet == ReactionState.BothSet)
		{
			SetReactionTimeUIAndStartAnimation();

			// Reset the timers (we want to catch a scenario where 3 reaction times get sent - one incorrect and two correct)
			Reset();
		}
	}

	public void Clear()
	{
		Reset();
		CanvasGroup.alpha	= 0.0f;
	}

	public void Reset()
	{
		ReactionTimesSet			= ReactionState.NoneSet;
		// -1 marks a time that has not arrived yet.
		LocalPlayerReactionTime		= -1.0f;
		RemotePlayerReactionTime	= -1.0f;
	}

	public void SetReactionTimeAndSend(float reactionTime)
	{
		LocalPlayerReactionTime	 = reactionTime;
		ReactionTimesSet		|= ReactionState.PlayerSet;

		if(NetworkManager.IsOpponentBot())
		{
			return;
		}

		// The buffer is zeroed before the float is written into it, then sent with the
		// reaction-time command's code and sizes.
		Array.Clear(WriteBytes, 0, WriteBytes.Length);
		BytesConverter.ToBytes.Convert(WriteBytes, 0, reactionTime);

		GSRTHelper.SendCustomGSRTMessage(Topic.Realtime, WriteBytes, 
			NetworkCommands.UI.ReactionTime.Code,
			NetworkCommands.UI.ReactionTime.Readable,
			NetworkCommands.UI.ReactionTime.DataSizes);
	}

	public void SetOpponentReactionTime(float reactionTime)
	{
		// As we're not waiting for UIGameCountdown to say when we can see the opponents reaction time, set it straight away
		RemotePlayerReactionTime	 = reactionTime;
		ReactionTimesSet			|= ReactionState.OpponentSet;
	}

	private IEnumerator Animate()
	{
		// Lerp in
		Coroutine FadeInCoroutineLoop = new CoroutineLoop(duration: 0.25f, loop: delegate (float progress)
		{
			CanvasGroup.alpha = progress;
		}).Start();

		yield return FadeInCoroutineLoop;
		
		// Wait a sec then
		yield return new WaitForSeconds(2.0f);
		
		// Lerp Out
		Coroutine FadeOutCoroutineLoop = new CoroutineLoop(duration: 0.25f, loop: delegate (float progress)
		{
			CanvasGroup.alpha = 1.0f - progress;
		}).Start();

		yield return FadeOutCoroutineLoop;
	}

	private void SetReactionTimeUIAndStartAnimation()
	{
		// Lower reaction times are faster
		float ReactionTimeDifference	= LocalPlayerReactionTime - RemotePlayerReactionTime;

		// The player's lane decides which side's text shows the local time.
		bool LocalPlayerOnLeft = (RaceInfo.PlayerCarController.SplineData.Lane == CarSplineData.eLane.Left);

		Text LocalPlayerUIText	= LocalPlayerOnLeft ? LeftPlayerReactionTimeText : RightPlayerReactionTimeText;
		LocalPlayerUIText.text	= "{0}: {1:F3}".Args(Language.Get("TEXT_RESULTS_SCREEN_YOU"), LocalPlayerReactionTime);

		Text RemotePlayerUIText	= LocalPlayerOnLeft ? RightPlayerReactionTimeText : LeftPlayerReactionTimeText;
		RemotePlayerUIText.text	= "{0}: {1:F3}".Args(Language.Get("TEXT_RESULTS_SCREEN_RIVAL"), RemotePlayerReactionTime);

		// The format has three sections: positives get "+", negatives get "-" and zero shows
		// "0.000" without a sign.
		ReactionTimeDifferenceText.text		= ReactionTimeDifference.ToString("+0.000;-0.000;0.000");
		ReactionTimeDifferenceText.color	= (ReactionTimeDifference < 0.0f) ?  BetterReactionTimeColor : ((ReactionTimeDifference == 0.0f) ? EqualReactionTimeColor : WorseReactionTimeColor);

		StartCoroutine(Animate());
	}

	public void OnReadGameSparksStream(int opCode, int sender, System.IO.Stream stream, int length)
	{
		// The read buffer is cleared even when the message is then ignored.
		Array.Clear(ReadBytes, 0, ReadBytes.Length);

		// Incoming messages are ignored once the race result is LostFalseStart.
		if(NetworkManager.GetRaceResult() == eRaceResultState.LostFalseStart)
		{
			return;
		}

		if(opCode == NetworkCommands.UI.ReactionTime.Code)
		{
			// A payload that fails validation is dropped without setting the opponent bit.
			if(!GSRTHelper.ReadBytesFromStreamAndValidate(ReadBytes, NetworkCommands.UI.ReactionTime.DataSizes, stream, length))
			{
				return;
			}

			RemotePlayerReactionTime = BytesConverter.FromBytes.ToSingle(ReadBytes, 0);
			AnalyticsManager.OnRaceStartReactionRival(RemotePlayerReactionTime);

			ReactionTimesSet |= ReactionState.OpponentSet;
		}
	}
}
