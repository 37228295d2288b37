/*
 * Describes each storefront location as a named list of store items, and answers availability,
 * reward and price queries for them by purchase type. IAP items are passed to IAPManager and ad
 * items to AdsManager. The Facebook-like item is tracked by a persisted flag, so it stops being
 * available once used. Reward and price queries first run the availability check. A manual debug
 * panel lists every item with its status, reward, price and any active IAP offer, and lets the
 * item be purchased from the panel.
 */
using System;
using System.Linq;
using UnityEngine;

[DebuggableClass(DebugPanelFlags.None)]
public class StoreManager : HutchSingleton<StoreManager>
{
	/// <summary>
	/// Player-prefs key for the like flag, stored as 1 or 0. Any other stored value reads as false.
	/// </summary>
	private const string k_sLikedOnFacebookKey = "LikedOnFacebook";

	[Serializable]
	public enum StoreItemType
	{
		IAP,
		IncentivisedVideoAd,
		OfferWall,
		FacebookLike,
	};

	[Serializable]
	public enum StoreItemReward
	{
		Cash,			// Soft Currency
		Gold,			// Hard Currency
		UpgradeExpediteMins,
		FallbackBet,
		Laps,
		ServicingExpediteMins,
		CashFallbackBonus,
		SilverKeys,
		GoldKeys
	};

	[Serializable]
	public class StoreItem
	{
		public string m_sName;
		public StoreItemType m_purchaseType;
		public	StoreItemReward m_rewardType;
		public string m_sIAPProductId;
		public AdsManager.AdZone m_adZone;
		public bool m_bIsAvailable = true;
	};

	[Serializable]
	public class StoreLocation
	{
		public string m_sName;
		public StoreItem[] m_storeItems;
	};

	[DebugPanelClassInstance]
	public static StoreManager Get { get { return HutchSingleton<StoreManager>.Get; } }
	
	/// <summary>
	/// Configured locations. Lookups return the first match by name, so duplicate names hide later
	/// entries.
	/// </summary>
	public StoreLocation[]	m_storeLocations;

	public bool HasLikedOnFacebook
	{
		get 
		{
			return HutchPlayerPrefs.GetInt(k_sLikedOnFacebookKey, 0) == 1;
		}
		set 
		{
			HutchPlayerPrefs.SetInt(k_sLikedOnFacebookKey, value ? 1 : 0);
		}
	}
	/// <summary>
	/// Defers entirely to IAPManager, including its optional error dialog.
	/// </summary>
	public bool IsStoreAvailable(bool bShowErrorDialog = true)
	{
		if (HutchSingleton<IAPManager>.Get.IsStoreAvailable(bShowErrorDialog))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Returns null for an unknown location name.
	/// </summary>
	public StoreItem[] FindStoreLocationItems(string sLocationName)
	{
		StoreLocation pcStoreLocation = m_storeLocations.Where( x => x.m_sName == sLocationName ).FirstOrDefault();
		if (pcStoreLocation == null)
		{
			return null;
		}
		
		return pcStoreLocation.m_storeItems;
	}

	public StoreItem FindStoreItem(string sLocationName, string sItemName)
	{
		StoreItem[] aStoreItems = FindStoreLocationItems(sLocationName);
		if (aStoreItems == null)
		{
			return null;
		}

		return aStoreItems.Where( x => x.m_sName == sItemName ).FirstOrDefault();
	}

	/// <summary>
	/// Searches locations in array order and returns the first item with that name.
	/// </summary>
	public StoreItem FindStoreItem(string sItemName)
	{
		for (int iLocation = 0 ; iLocation < m_storeLocations.Length ; ++iLocation)
		{
			StoreItem[] aStoreItems = m_storeLocations[iLocation].m_storeItems;

			StoreItem pcStoreItem = aStoreItems.Where( x => x.m_sName == sItemName ).FirstOrDefault();

			if (pcStoreItem != null)
			{
				return pcStoreItem;
			}
		}

		return null;
	}

	/// <summary>
	/// Null items and items switched off in configuration are rejected before the check by purchase
	/// type.
	/// </summary>
	public bool IsItemAvailable(StoreItem item)
	{
		if (item == null || !item.m_bIsAvailable)
		{
			return false;
		}

		switch (item.m_purchaseType)
		{
		case StoreItemType.IAP:
			{
				return HutchSingleton<IAPManager>.Get.IsIAPAvailable(item.m_sIAPProductId);
			}
		case StoreItemType.IncentivisedVideoAd:
			{
				return AdsManager.Get.IsIncentivisedVideoAvailable(item.m_adZone);
			}
		case StoreItemType.OfferWall:
			{
				return AdsManager.Get.IsOfferWallAvailable(item.m_adZone);
			}
		case StoreItemType.FacebookLike:
			{
				return !HasLikedOnFacebook;
			}
		}

		return false;
	}

	/// <summary>
	/// Outputs stay null and -1 when the item is unavailable. An offer-wall item returns true
	/// without filling either output, and a like item sets only the reward type's name.
	/// </summary>
	public bool GetItemReward(StoreItem item, out string sRewardCurrency, out int nRewardQuantity)
	{
		sRewardCurrency = null;
		nRewardQuantity = -1;

		if (!IsItemAvailable(item))
		{
			return false;
		}

		switch (item.m_purchaseType)
		{
		case StoreItemType.IAP:
			{
				return HutchSingleton<IAPManager>.Get.GetIAPReward(item.m_sIAPProductId, out sRewardCurrency, out nRewardQuantity);
			}
		case StoreItemType.IncentivisedVideoAd:
			{
				return AdsManager.Get.GetIncentivisedVideoReward(out sRewardCurrency, out nRewardQuantity, item.m_adZone);
			}
		case StoreItemType.OfferWall:
			{
				return true;
			}
		case StoreItemType.FacebookLike:
			{
				sRewardCurrency = item.m_rewardType.ToString();
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// IAP prices come from IAPManager's formatted price. The other types return fixed labels.
	/// </summary>
	public bool GetItemPrice(StoreItem item, out string sPrice)
	{
		sPrice = null;

		if (!IsItemAvailable(item))
		{
			return false;
		}

		switch (item.m_purchaseType)
		{
		case StoreItemType.IAP:
			{
				bool located = HutchSingleton<IAPManager>.Get.GetIAPFormattedPrice(item.m_sIAPProductId, out sPrice);
				return located;
			}
		case StoreItemType.IncentivisedVideoAd:
			{
				sPrice = Language.Get("TEXT_IAP_WATCH_VIDEO_AD");
				return true;
			}
		case StoreItemType.OfferWall:
			{
				sPrice = Language.Get("TEXT_IAP_VIEW_OFFERS");
				return true;
			}
		case StoreItemType.FacebookLike:
			{
				sPrice = "Like us on Facebook";
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Does not check availability first. The like item marks itself as liked as soon as the page
	/// is opened, which makes it unavailable from then on.
	/// </summary>
	public void PurchaseItem(StoreItem item, Sprite image = null)
	{
		if (item == null)
		{
			return;
		}

		switch (item.m_purchaseType)
		{
		case StoreItemType.IAP:
			{
				HutchSingleton<IAPManager>.Get.StartIAPPurchase(item.m_sIAPProductId, image);
				break;
			}
		case StoreItemType.IncentivisedVideoAd:
			{
				// Music is stopped before the incentivised video is shown.
				AudioManager.StopMusic();
				AdsManager.Get.ShowIncentivisedVideo(item.m_adZone);
				break;
			}
		case StoreItemType.OfferWall:
			{
				AdsManager.Get.LaunchOfferWall(item.m_adZone);
				break;
			}
		case StoreItemType.FacebookLike:
			{
				HutchCore.ShowWebPage("https://www.facebook.com/ExampleStudioPage");
				HasLikedOnFacebook = true;
				break;
			}
		}
	}

	void Awake()
	{
	}

	void OnDestroy()
	{
	}

	[DebugPanelManualGUI]
	void DrawDebugPanel()
	{
		// Draws each location's items in order, or a placeholder when none are configured.
		if (Get.m_storeLocations != null && Get.m_storeLocations.Length > 0)
		{
			foreach (StoreLocation location in Get.m_storeLocations)
			{
				GUILayout.Label("Store Location: " + location.m_sName);

				foreach (StoreItem storeItem in location.m_storeItems)
				{
					DrawItem(storeItem);
				}
			}
		}
		else
		{
			GUILayout.Label("No store items.");
		}
	}

	/// <summary>
	/// One row per item: a purchase button, availability, reward, price and, for IAP items, the
	/// active offer. For example, "(100+50% extra 01D 02:03:04)" shows the original quantity, the
	/// percentage and the countdown.
	/// </summary>
	void DrawItem(StoreItem storeItem)
	{	
		using (GuiFlow flow = new GuiFlow(DebugPanel.ContentWidth))
		{
			if (flow.Button(GUILayout.Width(200f), storeItem.m_sName))
			{
				Get.PurchaseItem(storeItem);
			}
			flow.Text(Get.IsItemAvailable(storeItem) ? "Available" : "Not Available");

			string sQuantityCurrency;
			int nQuantityAmount;
			if (Get.GetItemReward(storeItem, out sQuantityCurrency, out nQuantityAmount))
			{
				flow.Format("=> {0}:{1:N0}", sQuantityCurrency, nQuantityAmount);
			}

			string sPrice = null;
			if (Get.GetItemPrice(storeItem, out sPrice))
			{
				flow.Format("for {0}", sPrice);
			}

			if (storeItem.m_purchaseType == StoreItemType.IAP)
			{
				int nOriginalQuantity = -1;
				int nOfferPercentage = -1;
				string sOfferExpiryTime = null;
				if (HutchSingleton<IAPManager>.Get.GetIAPOfferIfActive(storeItem.m_sIAPProductId, out nOriginalQuantity, out nOfferPercentage, out sOfferExpiryTime))
				{
					flow.Format("({0:N0}+{1}% extra {2})", nOriginalQuantity, nOfferPercentage, sOfferExpiryTime);
				}	
			}
		}		
	}
}
