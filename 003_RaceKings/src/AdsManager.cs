/*
 * Wraps SelreMex so game code can cache, show and hide ads, banners, reward videos, offer walls
 * and IAP offers per AdZone, each call going through only when SelreMex exists and ShouldShowAds
 * allows the zone. Awake calls StartAds, which creates SelreMex and hooks its reward and video
 * events, and OnDestroy unhooks them before destroying it. Per-zone suppression is kept in
 * HutchPlayerPrefs as 0 or 1 under a prefixed key. When a reward video is watched,
 * OnIncentivePerformed starts a coroutine that sends a GameSparks event and updates balances from
 * the reply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using UnityEngine;

using ConditionalAttribute = System.Diagnostics.ConditionalAttribute;

[DebuggableClass(DebugPanelFlags.StaticOnly)]
public class AdsManager : HutchSingleton<AdsManager>
{
	/// <summary>
	/// AfterRace is 0 and each later zone counts up by one; None and Current are negative markers,
	/// which OnUpdateVideoDetails skips by testing adZone &gt;= 0.
	/// </summary>
	public enum AdZone
	{
		None = -1,
		AfterRace,
		FallbackBet,
		GoldStore,
		ServicingClassA,
		ServicingClassB,
		ServicingClassC,
		ServicingClassS,
		ServicingExpedite,
		UpgradeExpedite,
		Current = -2
	}
	
	/// <summary>
	/// Combined with the zone name, so GoldStore is stored under SuppressAdZone_GoldStore.
	/// </summary>
	private const string k_sSuppressAdZoneKeyPrefix = "SuppressAdZone_";

	/// <summary>
	/// When set, ShouldShowAds returns true for any zone, overriding suppression, unless the device
	/// is a TV.
	/// </summary>
	[DebugEdit]
	public static bool ForceShowAds;

	[DebugEdit]
	public static bool ForceWTE;

	public bool m_bAdsManagerLogging = true;

	public static AdsManager Get
	{
		get { return HutchSingleton<AdsManager>.Get; }
	}
	
	/// <summary>
	/// Held in SelreMex as an int, so reading or writing it needs SelreMex.Get to be available.
	/// </summary>
	public AdZone CurrentAdZone
	{
		get { return (AdZone)SelreMex.Get.CurrentAdZone; }
		set { SelreMex.Get.CurrentAdZone = (int)value; }
	}
	
	/// <summary>
	/// On TV devices this is false without asking SelreMex.
	/// </summary>
	public bool IsAdShowing { get { return HutchCore.IsDeviceTV() ? false : SelreMex.IsShowingAd; } }

	public void StartAds()
	{
		SelreMex.Create();
		
		SelreMex.IncentivePerformed += OnIncentivePerformed;
		SelreMex.UpdateVideoDetails += OnUpdateVideoDetails;
	}

	public void StopAds()
	{
		SelreMex.IncentivePerformed -= OnIncentivePerformed;
		SelreMex.UpdateVideoDetails -= OnUpdateVideoDetails;
		
		SelreMex.Destroy();
	}

	public void SetAdZoneSuppressed(AdZone adZone, bool bIsSuppressed)
	{
		// Current is resolved first so that a current zone of None still falls through to the next
		// check.
		if (adZone == AdZone.Current)
		{
			adZone = CurrentAdZone;
		}
		
		// None shares the AfterRace key, so suppressing None also suppresses AfterRace.
		if (adZone == AdZone.None)
		{
			adZone = AdZone.AfterRace;
		}

		string sAdZoneKey = k_sSuppressAdZoneKeyPrefix + adZone.ToString();
		// Written as 1 for suppressed and 0 otherwise; IsAdZoneSuppressed treats only 1 as
		// suppressed.
		HutchPlayerPrefs.SetInt(sAdZoneKey, (!bIsSuppressed) ? 0 : 1);
	}
	
	public bool IsAdZoneSuppressed(AdZone adZone)
	{
		if (adZone == AdZone.Current)
		{
			adZone = CurrentAdZone;
		}
		
		if (adZone == AdZone.None)
		{
			adZone = AdZone.AfterRace;
		}

		string sAdZoneKey = k_sSuppressAdZoneKeyPrefix + adZone.ToString();
		bool bAdZoneSuppressed = HutchPlayerPrefs.GetInt(sAdZoneKey) == 1;
		return bAdZoneSuppressed;
	}

	public bool CacheAd(AdZone adZone = AdZone.Current)
	{
		// Returns true when a cache request was sent, not when an ad has loaded; IsAdCached asks
		// SelreMex for that.
		if (SelreMex.Exists && ShouldShowAds(adZone))
		{
			SelreMex.Get.CacheAd((int)adZone);
			return true;
		}

		return false;
	}
	
	public bool IsAdCached(AdZone adZone = AdZone.Current)
	{
		return SelreMex.Exists && SelreMex.Get.IsAdCached((int)adZone);
	}
	
	public bool ShowAdIfRequired(AdZone adZone = AdZone.Current)
	{
		if (SelreMex.Exists && ShouldShowAds(adZone))
		{
			SelreMex.Get.ShowAd((int)adZone);
			return true;
		}

		return false;
	}

	public bool ShowBannerAdIfRequired(AdZone adZone = AdZone.Current, float fScreenHeight = 0)
	{
		// fScreenHeight goes straight to SelreMex, whose ShowBanner result becomes the return
		// value.
		return SelreMex.Exists && ShouldShowAds(adZone) && SelreMex.Get.ShowBanner(fScreenHeight, (int)adZone);
	}
	
	public bool HideBannerAdIfRequired(AdZone adZone = AdZone.Current)
	{
		// Hiding skips ShouldShowAds, so a banner can still be removed after its zone is
		// suppressed or ForceShowAds is cleared.
		if (SelreMex.Exists)
		{
			SelreMex.Get.HideBanner((int)adZone);
			return true;
		}

		return false;
	}

	public bool IsIncentivisedVideoAvailable(AdZone adZone = AdZone.Current)
	{
		return SelreMex.Exists && ShouldShowAds(adZone, true) && SelreMex.Get.IsVideoIncentiveAvailable((int)adZone);
	}

	public bool GetIncentivisedVideoReward(out string sRewardCurrency, out int nRewardQuantity, AdZone adZone = AdZone.Current)
	{
		// These stay null and -1 whenever the method returns false.
		sRewardCurrency = null;
		nRewardQuantity = -1;
		
		if (SelreMex.Exists && ShouldShowAds(adZone, true))
		{
			sRewardCurrency = SelreMex.Get.VideoIncentiveName((int)adZone);
			nRewardQuantity = SelreMex.Get.VideoIncentiveAmount((int)adZone);

			// For example, a CashFallbackBonus amount of 2 with a fallback bonus of 500 is
			// reported as 1000.
			if (sRewardCurrency == StoreManager.StoreItemReward.CashFallbackBonus.ToString())
			{
				nRewardQuantity = nRewardQuantity * RaceBonusManager.GetFallbackBonus();
			}
			
			return true;
		}

		return false;
	}
	
	public bool ShowIncentivisedVideo(AdZone adZone = AdZone.Current)
	{
		if (SelreMex.Exists && ShouldShowAds(adZone, true) && SelreMex.Get.IsVideoIncentiveAvailable((int)adZone))
		{
			SelreMex.Get.ShowVideoIncentive((int)adZone);
			return true;
		}
		
		return false;
	}

	public bool IsOfferWallAvailable(AdZone adZone = AdZone.Current)
	{
		return SelreMex.Exists && ShouldShowAds(adZone, true) && SelreMex.Get.OfferWallAvailable((int)adZone);
	}

	public bool LaunchOfferWall(AdZone adZone = AdZone.Current)
	{
		if (SelreMex.Exists && ShouldShowAds(adZone, true) && SelreMex.Get.OfferWallAvailable((int)adZone))
		{
			SelreMex.Get.LaunchOfferWall((int)adZone);
			return true;
		}

		return false;
	}

	public bool IsIAPOfferAvailable(AdZone adZone = AdZone.Current)
	{
		return SelreMex.Exists && ShouldShowAds(adZone) && SelreMex.Get.IsIAPOfferAvailable((int)adZone);
	}

	private void Awake ()
	{
		StartAds();
	}
	
	private void OnDestroy ()
	{
		StopAds();
	}

	[Conditional("VERBOSE")]
	private void AdsManagerLog(string sMessage)
	{
		if (m_bAdsManagerLogging)
		{
			HutchCore.Log("AdsManager: " + sMessage);
		}
	}
	
	private bool ShouldShowAds(AdZone adZone = AdZone.Current, bool bIncentivised = false)
	{
		// Order matters: a TV device blocks ads even when ForceShowAds is set, and ForceShowAds
		// wins over suppression.
		if (HutchCore.IsDeviceTV())
		{
			return false;
		}
		if (ForceShowAds)
		{
			return true;
		}
		if (IsAdZoneSuppressed(adZone))
		{
			return false;
		}

		return !bIncentivised || true;
	}

	private void OnIncentivePerformed(string rewardType, int quantity)
	{
		// Only Cash, Gold and CashFallbackBonus are granted; any other reward type is ignored.
		// CashFallbackBonus is scaled the same way GetIncentivisedVideoReward reports it, so the
		// granted amount matches the shown one.
		switch (rewardType)
		{
		case "Cash":
			StartCoroutine(AdWatchedAddCurrency(rewardType, quantity));
			break;
		case "Gold":
			StartCoroutine(AdWatchedAddCurrency(rewardType, quantity));
			break;
		case "CashFallbackBonus":
			quantity *= RaceBonusManager.GetFallbackBonus();
			StartCoroutine(AdWatchedAddCurrency(rewardType, quantity));
			break;
		}
	}

	/// <summary>
	/// Callers read the outcome through the WrappedValue outputs once the request finishes: result
	/// is true only when adRateCheck is present and true, and reset falls back to 30 when
	/// adRateReset or the whole ScriptData is missing.
	/// </summary>
	public static IEnumerator<UnityEngine.YieldInstruction> AdvertRateCheck(WrappedValue<bool> result, WrappedValue<float> reset)
	{
		string reason = "AdvertRateCheck";
		return new LogEventRequest()
			.SetEventKey("AdvertRateCheck")
			.SetMaxQueueTimeInSeconds(ServerRequestTimeouts.AdvertRateCheck)
			.SetMaxResponseTimeInSeconds(ServerResponseTimeouts.AdvertRateCheck)
			.AwaitResponse(ResponseFlags.ShowOverlay, (response) =>
				{
					var scriptData = response.ScriptData;
					if (scriptData == null)
					{
						Debug.LogWarning("No ScriptData in {0} response", reason);
						result.Set(false);
						reset.Set(30f);
					}
					else {
						bool? show = scriptData.GetBoolean("adRateCheck");
						result.Set(show.HasValue && show.Value);
						float? delay = scriptData.GetFloat("adRateReset");
						reset.Set(delay.HasValue ? delay.Value : 30f);
					}
				}
			);
	}

	private static IEnumerator<UnityEngine.YieldInstruction> AdWatchedAddCurrency(string type, long amount) {
		// The event key is built from the reward type, for example AdWatchedAddGold.
		var key = "AdWatchedAdd" + type;
		return new LogEventRequest()
			.SetEventKey(key)
			.SetEventAttribute("amount", amount)
			.SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Currency_W2EGold)
			.SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Currency_W2EGold)
			.AwaitResponse(ResponseFlags.ShowOverlay, (response) => { 
				// Balances are taken from the server response rather than added locally.
				CurrencyManager.UpdateBalances(response);
			});
	}

	private void OnUpdateVideoDetails()
	{
		// Reads each non-negative zone's reward name and amount from SelreMex.
		foreach (AdZone adZone in Enum.GetValues(typeof(AdZone)))
		{
			if (adZone >= 0)
			{
				string sRewardCurrency = SelreMex.Get.VideoIncentiveName((int)adZone);
				int nRewardQuantity = SelreMex.Get.VideoIncentiveAmount((int)adZone);
			}
		}
	}
}
