using Xunit;

// DesignParams (CarParams -> GlobalCarParams).
public class RacingDesignParamsTests
{
	[Fact]
	public void DriftZoneSpringAndForceEquationsAtAFewAngles()
	{
		Assert.Equal(5.0f, DesignParams.Formulae.DriftZoneAngleToSpringTensionEq1(0f), 4);
		Assert.Equal(6.0f, DesignParams.Formulae.DriftZoneAngleToSpringTensionEq1(10f), 4);
		Assert.Equal(2.0f, DesignParams.Formulae.DriftZoneAngleToSpringTensionEq2(10f), 4);
		Assert.Equal(1.125f, DesignParams.Formulae.DriftZoneAngleToSpringTensionEq3(7.5f), 4);
		Assert.Equal(8.5f, DesignParams.Formulae.DriftZoneAngleToSpringTensionEq4(45f), 4);
		Assert.Equal(12.0f, DesignParams.Formulae.DriftZoneAngleToSpringTensionEq5(90f), 4);

		Assert.Equal(2.0f, DesignParams.Formulae.EvaluatePipDriftZoneAccelerationForce(0), 4);
		Assert.Equal(5.0f, DesignParams.Formulae.EvaluatePipDriftZoneAccelerationForce(53), 3);
		Assert.Equal(15.0f, DesignParams.Formulae.EvaluatePipDriftZoneBrakingForce(0), 4);
		Assert.Equal(5.0f, DesignParams.Formulae.EvaluatePipDriftZoneBrakingForce(53), 3);
		Assert.Equal(5000.0f, DesignParams.Formulae.EvaluatePipHandbrakeForce(53), 1);
	}

	[Fact]
	public void AFasterUpgradeSpeedCutsMoreStraightZoneTime()
	{
		var fast = new DesignParams { Acc0_60_mph = 5f, Class = CarPerformanceParams.CarClass.C,
			BaseToPropackUpgradeSpeed = DesignParams.UpgradeSpeed.VERY_FAST, PropackToTuningPackUpgradeSpeed = DesignParams.UpgradeSpeed.VERY_FAST };
		var slow = new DesignParams { Acc0_60_mph = 5f, Class = CarPerformanceParams.CarClass.C,
			BaseToPropackUpgradeSpeed = DesignParams.UpgradeSpeed.VERY_SLOW, PropackToTuningPackUpgradeSpeed = DesignParams.UpgradeSpeed.VERY_SLOW };

		Assert.True(fast.GetStraightZoneSpeedToTime(DesignParams.Statuses.PROPACK) < slow.GetStraightZoneSpeedToTime(DesignParams.Statuses.PROPACK));
		Assert.True(fast.GetStraightZoneSpeedToTime(DesignParams.Statuses.TUNINGPACK) < slow.GetStraightZoneSpeedToTime(DesignParams.Statuses.TUNINGPACK));
	}
}
