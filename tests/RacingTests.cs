using RaceKings.CameraSequencer;
using UnityEngine;
using Xunit;

[Collection("EngineLoop")]
public class RacingTests
{
	[Fact]
	public void CleanedTimesMakeTheWinnerFasterInAWonAndALostRace()
	{
		RaceTimeCleaner.CleanRaceTime won = RaceTimeCleaner.Clean(true, 61.2344f, 61.2341f);
		Assert.True(won.PlayerTime < won.OpponentTime);

		RaceTimeCleaner.CleanRaceTime lost = RaceTimeCleaner.Clean(false, 61.2344f, 61.2341f);
		Assert.True(lost.OpponentTime < lost.PlayerTime);
	}

	[Fact]
	public void EasingCurvesRunFromZeroToOneThroughTheMiddle()
	{
		foreach (EaseType ease in new[] { EaseType.Linear, EaseType.InOutSmooth, EaseType.InOutSmoother })
		{
			Assert.Equal(0f, CS_Easing.LerpTransform(0f, ease), 5);
			Assert.Equal(0.5f, CS_Easing.LerpTransform(0.5f, ease), 5);
			Assert.Equal(1f, CS_Easing.LerpTransform(1f, ease), 5);
		}
		Assert.Equal(0.15625f, CS_Easing.InOutSmooth(0.25f), 5);
		Assert.Equal(0.103515625f, CS_Easing.InOutSmoother(0.25f), 5);
		Assert.Equal(0.25f, CS_Easing.EaseInQuad(0.5f), 5);
	}

	[Fact]
	public void AFalseStartLosesTheRaceAndAFailedStartFails()
	{
		EngineLoop.Reset();
		NetworkRaceController controller = new GameObject("race").AddComponent<NetworkRaceController>();
		float time, opponentTime, corners;

		controller.SetStartState();
		controller.LocalPlayerFalseStarted();
		Assert.Equal(eRaceResultState.LostFalseStart, controller.GetRaceResult(out time, out opponentTime, out corners));

		controller.SetStartState();
		controller.BotFalseStarted();
		Assert.Equal(eRaceResultState.WonOpponentFalseStart, controller.GetRaceResult(out time, out opponentTime, out corners));

		GenericStatus status = new GenericStatus();
		status.Set(eGenericStatus.Failure);
		RaceControllerResult result = new RaceControllerResult();
		result.FromStatus(status);
		Assert.Equal(eRaceControllerResult.Fail, result.Value);
	}

	[Fact]
	public void LapTimesAddUpToRaceTimesClampedToTheTimedLaps()
	{
		LapCalculationResult result = new LapCalculationResult();
		result.Reset(3);
		result.ColdLap = 30f;
		result.HotLap = 28f;
		Assert.True(result.Success);
		Assert.Equal(86f, result.Time, 4);
		Assert.Equal(2, result.ClampedNumLaps);
		Assert.Equal(58f, result.ClampedTime, 4);

		PredictedTimes predicted = default(PredictedTimes);
		predicted.FromLapCalculationResult(result);
		Assert.Equal(86f, predicted.Time, 4);
		Assert.Equal(58f, predicted.ClampedTime, 4);
		Assert.Equal(95f, new PredictedTimes(95f, 0f, 1).Time, 4);

		result.Reset();
		Assert.False(result.Success);
	}
}
