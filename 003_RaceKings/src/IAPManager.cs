/*
 * Connects the game's purchasable products to the ZalnoviaStore and pulls server prices and offers
 * onto them. On wake it first requests the virtual-goods list from GameSparks, then creates the
 * store, hooks its events, registers every configured product and requests the product list. Each
 * store event moves a private state machine, and each state change shows or hides a purchase
 * dialog. The product array is shared state. The server refresh rewrites quantities, availability
 * and offer fields on it, and the reward, price and offer getters read those fields back out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Scene-level singleton that owns the store's lifetime. Its dialog methods are also exposed as
/// debug buttons.
/// </summary>
[DebuggableClass(DebugPanelFlags.None)]
public class IAPManager : HutchSingleton<IAPManager>
{
	/// <summary>
	/// A store product with optional offer fields. They are reset and then filled from the virtual
	/// good's description each time RefreshIAPVirtualGoodsInfo gets a response.
	/// </summary>
	[Serializable]
	public class IAP : ZalnoviaStore.Product
	{
		/// <summary>
		/// The defaults of -1 and MinValue/MaxValue mean no offer. With an unbounded period, the
		/// active flag alone decides the offer.
		/// </summary>
		public bool m_bIsOfferActive = false;
		public int m_nOfferQuantity = -1;
		public int m_nOfferPercentage = -1;
		public DateTime m_offerPeriodStartDate = DateTime.MinValue;
		public DateTime m_offerPeriodEndDate = DateTime.MaxValue;

		/// <summary>
		/// True only while the flag is set and local time lies strictly between the start and end
		/// dates. A time exactly equal to either bound counts as inactive.
		/// </summary>
		public bool IsOfferActiveNow
		{
			get
			{
				DateTime now = DateTime.Now;
				return m_bIsOfferActive && (DateTime.Compare(now, m_offerPeriodStartDate) > 0) && (DateTime.Compare(now, m_offerPeriodEndDate) < 0);
			}
		}
	}

	/// <summary>
	/// Tracks where the store flow is. ChangeState ignores a transition into the state it is
	/// already in.
	/// </summary>
	private enum EState
	{
		k_eNone,
		k_eWaitForProductList,
		k_eProductListReceived,
		k_ePurchaseStarted,
		k_ePurchaseComplete,
		k_ePurchaseFailed,
		k_ePurchaseCancelled
	}

	/// <summary>
	/// Configured product list. It is registered with the store at start-up and looked up by
	/// m_sProductIdentifier in the refresh, purchase-complete and dialog code.
	/// </summary>
	public IAP[] 		m_IAPProducts;

	private EState		m_eCurrState;
	private string		m_sPurchaseProductID = string.Empty;	// ID of product that is being purchased (can be used if feedback without having to check whether store is busy)
	/// <summary>
	/// Optional image passed to StartIAPPurchase. The complete dialog shows it and then clears it.
	/// </summary>
	private Sprite 		m_purchaseProductImage;

	/// <summary>
	/// Set when a refresh is requested while offline. Update retries the refresh once the
	/// connection returns.
	/// </summary>
	private bool        m_bIsPendingVirtualGoodsRefresh;

	/// <summary>
	/// Start up the ZalnoviaStore.
	/// </summary>
	public void StartStore()
	{
		//Create ZalnoviaStore
		HutchSingleton<ZalnoviaStore>.Create();
		// These handlers must be subscribed before RequestProductList is issued by the state
		// change below, so that the store's setup event is not missed.
		HutchSingleton<ZalnoviaStore>.Get.StoreSetup += OnStoreSetup;
		HutchSingleton<ZalnoviaStore>.Get.PurchaseStart += OnPurchaseStart;
		HutchSingleton<ZalnoviaStore>.Get.PurchaseComplete += OnPurchaseComplete;
		HutchSingleton<ZalnoviaStore>.Get.PurchaseHasFailed += OnPurchaseFailed;
		HutchSingleton<ZalnoviaStore>.Get.PurchaseIsCancelled += OnPurchaseCancelled;
		HutchSingleton<ZalnoviaStore>.Get.RestoreStarted += OnRestoreStarted;
		HutchSingleton<ZalnoviaStore>.Get.RestoreFailed += OnRestoreFailed;

		//Setup available products
		if (m_IAPProducts != null)
		{
			// Registration order follows the configured array. The same instances are later
			// mutated by the server refresh.
			for (int iIndex = 0 ; iIndex < m_IAPProducts.Length ; ++iIndex)
			{
				HutchSingleton<ZalnoviaStore>.Get.AddProduct(m_IAPProducts[iIndex]);
			}
		}

		//Start pulling in information about IAPs
		ChangeState(EState.k_eWaitForProductList);
	}

	/// <summary>
	/// Unsubscribes the same handlers StartStore added before destroying the store, and does
	/// nothing if no store exists.
	/// </summary>
	public void StopStore()
	{
		if (HutchSingleton<ZalnoviaStore>.Exists)
		{
			HutchSingleton<ZalnoviaStore>.Get.StoreSetup -= OnStoreSetup;
			HutchSingleton<ZalnoviaStore>.Get.PurchaseStart -= OnPurchaseStart;
			HutchSingleton<ZalnoviaStore>.Get.PurchaseComplete -= OnPurchaseComplete;
			HutchSingleton<ZalnoviaStore>.Get.PurchaseHasFailed -= OnPurchaseFailed;
			HutchSingleton<ZalnoviaStore>.Get.PurchaseIsCancelled -= OnPurchaseCancelled;
			HutchSingleton<ZalnoviaStore>.Get.RestoreStarted -= OnRestoreStarted;
			HutchSingleton<ZalnoviaStore>.Get.RestoreFailed -= OnRestoreFailed;
			HutchSingleton<ZalnoviaStore>.Destroy();
		}
	}

	/// <summary>
	/// Only reports whether the store finished setup. When it has not, it optionally shows the
	/// cannot-connect dialog, which itself does nothing without a top screen.
	/// </summary>
	public bool IsStoreAvailable(bool bShowErrorDialog = true)
	{
		if (HutchSingleton<ZalnoviaStore>.Get.IsStoreSetup)
		{
			return true;
		}

		if (bShowErrorDialog)
		{
			ShowStoreUnavailableDialog();
		}

		return false;
	}

	/// <summary>
	/// Requires both store setup and the store's own per-product availability.
	/// </summary>
	public bool IsIAPAvailable(string sProductId)
	{
		return HutchSingleton<ZalnoviaStore>.Get.IsStoreSetup && HutchSingleton<ZalnoviaStore>.Get.IsProductAvailableInStore(sProductId);
	}

	/// <summary>
	/// Returns false with null and -1 when the product is unknown or is not an IAP. Otherwise the
	/// quantity is the offer quantity while an offer is active, else the base quantity.
	/// </summary>
	public bool GetIAPReward(string sProductId, out string sRewardCurrency, out int nRewardQuantity)
	{
		sRewardCurrency = null;
		nRewardQuantity = -1;

		ZalnoviaStore.Product pcProductGeneric = HutchSingleton<ZalnoviaStore>.Get.GetProduct(sProductId);
		if (pcProductGeneric == null || !(pcProductGeneric is IAP))
		{
			return false;
		}

		IAP pcIAP = pcProductGeneric as IAP;
		sRewardCurrency = pcIAP.m_sGameItem;
		nRewardQuantity = pcIAP.IsOfferActiveNow ? pcIAP.m_nOfferQuantity : pcIAP.m_nQuantity;

		return true;
	}

	/// <summary>
	/// Prefers the store's localized formatted price. Without one, it joins the store's reference
	/// currency code directly to the reference price with no separator, so "USD" and "0.99" give
	/// "USD0.99".
	/// </summary>
	public bool GetIAPFormattedPrice(string sProductId, out string sFormattedPrice)
	{
		sFormattedPrice = null;

		ZalnoviaStore.Product pcIAP = HutchSingleton<ZalnoviaStore>.Get.GetProduct(sProductId);
		if (pcIAP == null)
		{
			return false;
		}

		if (!string.IsNullOrEmpty(pcIAP.m_sFormattedPrice))
		{
			sFormattedPrice = pcIAP.m_sFormattedPrice;
		}
		else
		{
			sFormattedPrice = HutchSingleton<ZalnoviaStore>.Get.ReferenceCurrencyCode + pcIAP.m_sReferencePrice;
		}

		return true;
	}

	public bool GetIAPReferencePrice(string sProductId, out string sReferencePrice)
	{
		sReferencePrice = null;

		ZalnoviaStore.Product pcIAP = HutchSingleton<ZalnoviaStore>.Get.GetProduct(sProductId);
		if (pcIAP == null)
		{
			return false;
		}

		sReferencePrice = pcIAP.m_sReferencePrice;
		return true;
	}

	/// <summary>
	/// Unknown or non-IAP products count as having no offer.
	/// </summary>
	public bool GetIAPIsOfferActiveNow(string sProductId)
	{
		ZalnoviaStore.Product pcProductGeneric = HutchSingleton<ZalnoviaStore>.Get.GetProduct(sProductId);
		if (pcProductGeneric == null || !(pcProductGeneric is IAP))
		{
			return false;
		}
		
		IAP pcIAP = pcProductGeneric as IAP;
		return pcIAP.IsOfferActiveNow;
	}

	/// <summary>
	/// Fills its outputs only when an offer is active right now. The expiry text stays null for an
	/// offer with no end date.
	/// </summary>
	public bool GetIAPOfferIfActive(string sProductId, out int nOriginalQuantity, out int nOfferPercentage, out string sOfferExpiryTime)
	{
		nOriginalQuantity = -1;
		nOfferPercentage = -1;
		sOfferExpiryTime = null;

		ZalnoviaStore.Product pcProductGeneric = HutchSingleton<ZalnoviaStore>.Get.GetProduct(sProductId);
		if (pcProductGeneric == null || !(pcProductGeneric is IAP))
		{
			return false;
		}
		
		IAP pcIAP = pcProductGeneric as IAP;
		if (!pcIAP.IsOfferActiveNow)
		{
			return false;
		}

		nOriginalQuantity = pcIAP.m_nQuantity;
		nOfferPercentage = pcIAP.m_nOfferPercentage;
		if (pcIAP.m_offerPeriodEndDate < DateTime.MaxValue)
		{
			// Counts down from local now. For example, 1 day 2 h 3 min 4 s left formats as "01D
			// 02:03:04", and whole days are not capped at two digits.
			TimeSpan countdown = pcIAP.m_offerPeriodEndDate - DateTime.Now;
			sOfferExpiryTime = string.Format("{0:00}D {1:00}:{2:00}:{3:00}", countdown.Days, countdown.Hours, countdown.Minutes, countdown.Seconds);
		}

		return true;
	}

	/// <summary>
	/// The image is stored before the purchase starts, so it is still set when the store reports
	/// completion and the complete dialog runs.
	/// </summary>
	public bool StartIAPPurchase(string sProductId, Sprite image = null)
	{
		m_purchaseProductImage = image;
		return HutchSingleton<ZalnoviaStore>.Get.StartPurchaseStoreProduct(sProductId);
	}

	/// <summary>
	/// Call Game Sparks servers to refresh prices and offers.
	/// </summary>
	public void RefreshIAPVirtualGoodsInfo()
	{
		// Offline calls only set the pending flag and return, leaving product data untouched.
		if (!NetworkManager.IsNrtConnected())
		{
			IAPManagerLog("RefreshIAPVirtualGoodsInfo() not connected, set m_bIsPendingVirtualGoodsRefresh");
			m_bIsPendingVirtualGoodsRefresh = true;
			return;
		}

		// Catches exceptions thrown within this call and hands them to HutchCore.LogException.
		try
		{
			IAPManagerLog("RefreshIAPVirtualGoodsInfo() -> ListVirtualGoodsRequest()");
		// Every product is marked unavailable before the request. Only goods matched in a
		// successful response become available again, so an error response leaves all of them
		// unavailable.
		foreach (var product in m_IAPProducts)
		{
			product.m_available = ZalnoviaStore.Product.Availability.k_eUnavailable;
		}

		new GameSparks.Api.Requests.ListVirtualGoodsRequest()
			.SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Shop_ListGoods)
			.SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Shop_ListGoods)
			.LogResponse(ResponseFlags.AllowEmpty, (response) =>
				{
					if (response.HasErrors)
					{
						IAPManagerLog("ListVirtualGoodsRequest failed with error: " + response.Errors.JSON);
					}
					else
					{
						IAPManagerLog("ListVirtualGoodsRequest received: " + response.VirtualGoods);

						//Iterate through List Virtual Goods results.
						foreach (var virtualGood in response.VirtualGoods)
						{
							// Goods are matched to products by their iOS App Store product ID.
							// Goods without a matching product are skipped.
							IAP iap = m_IAPProducts.Where(x => x.m_sProductIdentifier == virtualGood.IosAppStoreProductId).FirstOrDefault();
							if (iap == null)
							{
								continue;
							}

							iap.m_available = ZalnoviaStore.Product.Availability.k_eAvailable;

							//Cost, if it is 0, the VG can be free.
							switch (iap.m_sGameItem)
							{
							case "Gold":
								// Gold products take their quantity from Currency2Cost and Cash
								// products from Currency1Cost, with 0 when the cost is absent.
								// Other game items keep their configured quantity.
								iap.m_nQuantity = virtualGood.Currency2Cost.HasValue ? (int)virtualGood.Currency2Cost.Value : 0;
								break;
							case "Cash":
								iap.m_nQuantity = virtualGood.Currency1Cost.HasValue ? (int)virtualGood.Currency1Cost.Value : 0;
								break;
							}

							// Clears any offer from an earlier refresh, so a good whose
							// description is now empty ends up with no offer.
							iap.m_bIsOfferActive = false;
							iap.m_nOfferQuantity = -1;
							iap.m_nOfferPercentage = -1;
							iap.m_offerPeriodStartDate = DateTime.MinValue;
							iap.m_offerPeriodEndDate = DateTime.MaxValue;

							if (string.IsNullOrEmpty(virtualGood.Description))
							{
								continue;
							}

							//Parse any offer information held in the description.
							const string kDateTimeFormat = "d";
							// The description is read as comma-separated fields: offer quantity,
							// offer percentage, start date, end date. The dates use the short date
							// pattern of the en-GB culture.
							System.Globalization.CultureInfo kCultureInfo = new System.Globalization.CultureInfo("en-GB");
							string[] asOfferInfo = virtualGood.Description.Split(',');

							if (asOfferInfo.Length > 0)
							{
								// A field that fails to parse sets its output to its default, 0 or
								// DateTime.MinValue, instead of leaving the reset value. A field
								// that is not present keeps the reset value.
								int.TryParse(asOfferInfo[0], out iap.m_nOfferQuantity);
							}

							if (asOfferInfo.Length > 1)
							{
								int.TryParse(asOfferInfo[1], out iap.m_nOfferPercentage);
							}

							if (asOfferInfo.Length > 2)
							{
								DateTime.TryParseExact(asOfferInfo[2], kDateTimeFormat, kCultureInfo, System.Globalization.DateTimeStyles.None, out iap.m_offerPeriodStartDate);
							}

							if (asOfferInfo.Length > 3)
							{
								DateTime.TryParseExact(asOfferInfo[3], kDateTimeFormat, kCultureInfo, System.Globalization.DateTimeStyles.None, out iap.m_offerPeriodEndDate);
							}

							//Only ok if there is a quantity.
							if (iap.m_nOfferQuantity > 0)
							{
								// The offer is enabled only when the parsed offer quantity is
								// positive. The date window is then checked at read time by
								// IsOfferActiveNow.
								iap.m_bIsOfferActive = true;

								// The percentage is derived only when that field was not present.
								// For example, an offer of 150 against a base of 100 gives (150 -
								// 100) * 100 / 100 = 50.
								if (iap.m_nOfferPercentage < 0)
								{
									//Percentage calculation;
									iap.m_nOfferPercentage = (iap.m_nOfferQuantity - iap.m_nQuantity) * 100 / iap.m_nQuantity;
								}
							}
						}
					}
				});
		}
		catch (Exception ex)
		{
			HutchCore.LogException(ex);
		}
	}

	/// <summary>
	/// Starts the server refresh before the store, and logs analytics first.
	/// </summary>
	private void Awake()
	{
		AnalyticsManager.OnIAPManagerStart();
		RefreshIAPVirtualGoodsInfo();
		StartStore();
	}

	private void OnDestroy()
	{
		StopStore();
	}

	private void Update()
	{
		// The flag is cleared after the retry call. Because the connection was just checked, that
		// call sends the request instead of setting the flag again.
		if (m_bIsPendingVirtualGoodsRefresh && NetworkManager.IsNrtConnected())
		{
			RefreshIAPVirtualGoodsInfo();
			m_bIsPendingVirtualGoodsRefresh = false;
		}
	}

	private void IAPManagerLog(string sMessage)
	{
	}

	//
	// State Machine
	//

	private void ChangeState(EState eNewState)
	{
		// A repeated transition into the current state returns before any dialog or request runs.
		if (eNewState == m_eCurrState)
		{
			return;
		}

		// Each transition's side effect runs before m_eCurrState is updated.
		switch (eNewState)
		{
		case EState.k_eWaitForProductList:
			HutchSingleton<ZalnoviaStore>.Get.RequestProductList();
			break;
		case EState.k_eProductListReceived:
			// Entering the list-received state clears any purchase ID left over.
			m_sPurchaseProductID = string.Empty;
			break;
		case EState.k_ePurchaseStarted:
			ShowPurchaseInProgressDialog();
			break;
		case EState.k_ePurchaseComplete:
			ShowPurchaseCompleteDialog();
			break;
		case EState.k_ePurchaseFailed:
			ShowPurchaseFailedDialog();
			break;
		case EState.k_ePurchaseCancelled:
			HidePurchaseInProgressDialog();
			break;
		}

		m_eCurrState = eNewState;
	}

	//
	// Event Callbacks
	//

	private void OnStoreSetup()
	{
		// Setup events are acted on only while waiting for the product list.
		if (m_eCurrState == EState.k_eWaitForProductList)
		{
			IAPManagerLog("IAPs are all setup.");
			ChangeState(EState.k_eProductListReceived);
		}
	}

	/// <summary>
	/// The product ID is stored before the state change so that later callbacks can log it.
	/// </summary>
	private void OnPurchaseStart(string sProductID)
	{
		IAPManagerLog("Purchase " + sProductID + " started.");
		m_sPurchaseProductID = sProductID;
		ChangeState(EState.k_ePurchaseStarted);
	}

	/// <summary>
	/// A non-sale completion is treated as a restore. It shows no dialog, and the profile is not
	/// updated.
	/// </summary>
	private void OnPurchaseComplete(string sProductID, bool bIsActualSale)
	{
		if (bIsActualSale)
		{
			// For an actual sale, a Gold purchase allows the upsell dialog. The saved purchase
			// data records the product's price and base quantity.
			IAP purchasedItem = m_IAPProducts.Where(x => x.m_sProductIdentifier == sProductID).FirstOrDefault();
			if (purchasedItem != null)
			{
				if (purchasedItem.m_sGameItem == "Gold")
				{
					EventFeedScreen.CanShowUpsellDialog = true;
				}

				PlayerProfile profile = ProfileManager.PlayerProfile;
				profile.LastIAPData = new LastInAppPurchaseData { Price = purchasedItem.m_sPrice, CurrencyReceived = purchasedItem.m_nQuantity };
				ProfileManager.PlayerProfile.Save();
			}

			IAPManagerLog("Purchase " + sProductID + " completed.");
			ChangeState(EState.k_ePurchaseComplete);
		}
		else
		{
			IAPManagerLog("Restore " + sProductID + " completed.");
		}

		// Cleared only after ChangeState, because ShowPurchaseCompleteDialog looks up the product
		// by this ID.
		m_sPurchaseProductID = string.Empty;
	}

	private void OnPurchaseFailed()
	{
		// A failure shows its dialog only while a purchase is in progress. If a cancel has already
		// moved the state, the failure is just logged.
		if (m_eCurrState == EState.k_ePurchaseStarted)
		{
			IAPManagerLog("Purchase " + m_sPurchaseProductID + " failed!");
			ChangeState(EState.k_ePurchaseFailed);
		}
		else
		{
			IAPManagerLog("Purchase " + m_sPurchaseProductID + " failed callback received but purchase already cancelled so ignoring.");
		}

		m_sPurchaseProductID = string.Empty;
	}

	/// <summary>
	/// Moving to the cancelled state hides the in-progress dialog.
	/// </summary>
	private void OnPurchaseCancelled()
	{
		IAPManagerLog("Purchase " + m_sPurchaseProductID + " cancelled!");
		ChangeState(EState.k_ePurchaseCancelled);

		m_sPurchaseProductID = string.Empty;
	}

	/// <summary>
	/// Both restore handlers show a system dialog with a single OK button and an empty callback.
	/// </summary>
	private void OnRestoreStarted()
	{
		string sTitle = HutchCore.Localise("RESTORE_PURCHASES_TITLE");
		string sMessage = HutchCore.Localise("RESTORE_PURCHASES_BODY");
		string sButton = HutchCore.Localise("BUTTON_OK");
		HutchCore.ShowSystemDialog(sTitle, sMessage, sButton, null, (bool bOK) => {});
	}

	private void OnRestoreFailed()
	{
		string sTitle = HutchCore.Localise("LOGIN_FAIL");
		string sMessage = HutchCore.Localise("NOT_ONLINE");
		string sButton = HutchCore.Localise("BUTTON_OK");
		HutchCore.ShowSystemDialog(sTitle, sMessage, sButton, null, (bool bOK) => {});
	}

	//
	// Game Dialogs
	//

	[DebugButton("Show Store Unavailable Dialog")]
	private bool ShowStoreUnavailableDialog()
	{
		// Each show-dialog method returns false and shows nothing when there is no top screen.
		if (ScreenManager.TopScreen == null)
		{
			return false;
		}

		GenericDialogBoxes.ShowGenericCannotConnectToStoreError(null);

		return true;
	}

	[DebugButton("Show Purchase In Progress Dialog")]
	private bool ShowPurchaseInProgressDialog()
	{
		if (ScreenManager.TopScreen == null)
		{
			return false;
		}

		DialogBoxSettings settings = new DialogBoxSettings
		{
			DisableAutoTranslate = true,

			Title = Language.Get("TEXT_IAP_PURCHASE_IN_PROGRESS"),
			Text = Language.Get("TEXT_IAP_PLEASE_WAIT"),
			PrefabName = "DialogBox_Blank",
			UntranslatedAnalyticsText = "TEXT_IAP_PLEASE_WAIT",
		};

		UIScreen.ShowDialogBox(settings);
		return true;
	}

	[DebugButton("Hide Purchase In Progress Dialog")]
	private bool HidePurchaseInProgressDialog()
	{
		// Pops the top screen only when it is a DialogBox. This assumes the in-progress dialog is
		// the one on top.
		DialogBox dialogBoxScreen = ScreenManager.TopScreen as DialogBox;
		if (dialogBoxScreen == null)
		{
			return false;
		}

		ScreenManager.PopScreen();
		return true;
	}

	[DebugButton("Show Purchase Complete Dialog")]
	private bool ShowPurchaseCompleteDialog()
	{
		if (ScreenManager.TopScreen == null)
		{
			return false;
		}

		string sRewardQuantityFormatted = string.Empty;

		// Finds the purchased product by ID to format its reward as hard (Gold) or soft (Cash)
		// currency. The offer quantity is used while an offer is active, matching GetIAPReward.
		foreach (var IAP in m_IAPProducts)
		{
			if (IAP.m_sProductIdentifier == m_sPurchaseProductID)
			{
				if (IAP.m_sGameItem == "Gold")
				{
					sRewardQuantityFormatted = Currency.Hard(IAP.IsOfferActiveNow ? IAP.m_nOfferQuantity : IAP.m_nQuantity);
				}
				else if (IAP.m_sGameItem == "Cash")
				{
					sRewardQuantityFormatted = Currency.Soft(IAP.IsOfferActiveNow ? IAP.m_nOfferQuantity : IAP.m_nQuantity);
				}

				break;
			}
		}

		// An empty reward string, from an unknown product or another game item, falls back to the
		// generic body. With an image, the image prefab is used.
		DialogBoxSettings settings = new DialogBoxSettings 
		{
			DisableAutoTranslate = true,

			Title = Language.Get("TEXT_IAP_PURCHASE_COMPLETE_HEADER"),
			Text = (sRewardQuantityFormatted == string.Empty) ? Language.Get("TEXT_IAP_PURCHASE_COMPLETE_GENERIC_BODY") : Language.Format("TEXT_IAP_PURCHASE_COMPLETE_BODY", sRewardQuantityFormatted),
			Image = m_purchaseProductImage,
			PrefabName = (m_purchaseProductImage != null) ? "DialogBox_image" : "DialogBox_Blank",
			UntranslatedAnalyticsText = "TEXT_IAP_PURCHASE_COMPLETE_GENERIC_BODY",
		};
		settings.AddUntranslatedButton(Language.Get("TEXT_TAP_TO_CONTINUE"), delegate
		{
			AudioManager.PlaySfx(SFX.UI.Select);
		});

		UIScreen.ShowDialogBox(settings);
		// Clears the image so that a later purchase without one does not reuse it.
		m_purchaseProductImage = null;
		return true;
	}

	[DebugButton("Show Purchase Failed Dialog")]
	private bool ShowPurchaseFailedDialog()
	{
		if (ScreenManager.TopScreen == null)
		{
			return false;
		}

		DialogBoxSettings settings = new DialogBoxSettings 
		{
			DisableAutoTranslate = true,

			Title = Language.Get("TEXT_IAP_PURCHASE_FAILED_HEADER"),
			Text = Language.Format("TEXT_IAP_PURCHASE_FAILED_BODY"),
			PrefabName = "DialogBox_Blank",
			UntranslatedAnalyticsText = "TEXT_IAP_PURCHASE_FAILED_BODY",
			IsErrorMessage = true,
		};
		settings.AddButton(Language.Get("TEXT_OK"), delegate
		{
			AudioManager.PlaySfx(SFX.UI.Select);
		});

		UIScreen.ShowDialogBox(settings);
		return true;
	}
}
