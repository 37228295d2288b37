// Stand-in for the Fuse Powered ads SDK (no ad network here): no ad is ever available and its events never fire.
using System;
using System.Collections.Generic;

public static class FuseSDK
{
	// The game's handler takes the SDK's FuseMisc.FuseError, which lives in the game assembly
	// (003_RaceKings/src/FuseMisc/Enums.cs) where this assembly cannot see it: the event takes any handler.
	public static FuseEventHandlers AdAvailabilityResponse { get; set; } = new FuseEventHandlers();

	public static event Action AdWillClose;

	public static event Action<FuseMisc.RewardedInfo> RewardedAdCompletedWithObject;

	public static void PreloadAdForZoneID(string zoneId)
	{
	}

	public static void ShowAdForZoneID(string zoneId, Dictionary<string, string> options)
	{
	}

	public static bool ZoneHasRewarded(string zoneId)
	{
		return false;
	}

	public static bool ZoneHasIAPOffer(string zoneId)
	{
		return false;
	}

	public static bool ZoneHasVirtualGoodsOffer(string zoneId)
	{
		return false;
	}

	public static FuseMisc.RewardedInfo GetRewardedInfoForZone(string zoneId)
	{
		return default(FuseMisc.RewardedInfo);
	}
}

// Takes handlers with += and -= like an event; as nothing is ever raised, none is kept.
public sealed class FuseEventHandlers
{
	public static FuseEventHandlers operator +(FuseEventHandlers e, Delegate handler)
	{
		return e;
	}

	public static FuseEventHandlers operator -(FuseEventHandlers e, Delegate handler)
	{
		return e;
	}
}
