/*
 * Rounds player and opponent race times to three decimals, then makes sure the rounded times still
 * differ by at least 0.001 in the direction of the result. Negative times are returned unrounded.
 */
using System;
using UnityEngine;

public class RaceTimeCleaner
{
	public struct CleanRaceTime
	{
		public float PlayerTime;

		public float OpponentTime;

		public override string ToString()
		{
			return string.Format("PlayerTime: {0}, OpponentTime: {1}", PlayerTime, OpponentTime);
		}
	}

	public const int NumDigits = 3;

	public static CleanRaceTime Clean(bool playerWon, float playerTime, float opponentTime)
	{
		if (playerTime < 0f || opponentTime < 0f)
		{
			return new CleanRaceTime
			{
				PlayerTime = playerTime,
				OpponentTime = opponentTime
			};
		}
		CleanRaceTime result = default(CleanRaceTime);
		result.PlayerTime = (float)Math.Round(playerTime, 3);
		result.OpponentTime = (float)Math.Round(opponentTime, 3);
		float num = Mathf.Pow(10f, -3f);
		// num is 0.001, the smallest step at three digits.
		num = (float)Math.Round(num, 3);
		// Example: the player won with 12.3451 and the opponent had 12.3454; both round to 12.345,
		// so the opponent becomes 12.346.
		if (playerWon || opponentTime > playerTime)
		{
			if (Mathf.Abs(result.OpponentTime - result.PlayerTime) < num)
			{
				result.OpponentTime = result.PlayerTime + num;
				return result;
			}
		}
		if (!playerWon || playerTime > opponentTime)
		{
			if (Mathf.Abs(result.PlayerTime - result.OpponentTime) < num)
			{
				// For a player loss with near-equal times, the opponent is set 0.001 below the
				// player so the opponent's time is the lower one.
				result.OpponentTime = result.PlayerTime - num;
			}
		}
		return result;
	}
}
