// Stand-in for the maker's (Hutch's) app-store billing layer, ZalnoviaStore (also spelt HutchStore): the store lists
// the products the game adds, but answers unpaid - a purchase starts and then fails, and no receipt is ever valid.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZalnoviaStore : MonoBehaviour
{
	[Serializable]
	public class Product
	{
		public enum Availability
		{
			k_eAvailable,
			k_eUnavailable
		}

		public string m_sProductIdentifier;
		public string m_sGameItem;
		public int m_nQuantity;
		public string m_sPrice;
		public string m_sFormattedPrice;
		public string m_sReferencePrice;
		public Availability m_available;
	}

	// Raised for a purchase validated by the server: product id, whether it was a sale (not a restore), the server's response.
	public static Action<string, bool, object> g_validationSucceededEvent;

	public event Action StoreSetup;
	public event Action<string> PurchaseStart;
	public event Action<string, bool> PurchaseComplete;
	public event Action PurchaseHasFailed;
	public event Action PurchaseIsCancelled;
	public event Action RestoreStarted;
	public event Action RestoreFailed;

	public string ReferenceCurrencyCode = "USD";

	readonly List<Product> Products = new List<Product>();

	public bool IsStoreSetup { get; private set; }

	public void AddProduct(Product product)
	{
		Products.Add(product);
	}

	public Product GetProduct(string sProductId)
	{
		return Products.Find(p => p.m_sProductIdentifier == sProductId);
	}

	public bool IsProductAvailableInStore(string sProductId)
	{
		return GetProduct(sProductId) != null;
	}

	// The store's answer is the list of products added.
	public void RequestProductList()
	{
		IsStoreSetup = true;
		if (StoreSetup != null)
		{
			StoreSetup();
		}
	}

	// There are no cached receipts to validate.
	public void LoadAndValidateCachedReceipts()
	{
	}

	// Starts the purchase, which is then not paid.
	public bool StartPurchaseStoreProduct(string sProductId)
	{
		if (!IsStoreSetup || GetProduct(sProductId) == null)
		{
			return false;
		}
		if (PurchaseStart != null)
		{
			PurchaseStart(sProductId);
		}
		if (PurchaseHasFailed != null)
		{
			PurchaseHasFailed();
		}
		return true;
	}
}
