public class CarDealerSettings
{
	// The total time it takes dealer to be ready to purchase from (refreshing)
	public int DealerTimeToRefresh;
	
	// The total length of time any cars for deliver from dealer will be purhasable for
	public int DealerPurchaseTime;
	
	public int CarDealerExpiryTime;
	
	// Used to indicate if the dealer should keep track if their stock is expiring
	public bool HasDealerExpiryTime;
	
	/// <summary>
	/// Prints the flag first and then the three times, so the log order differs from the field
	/// order.
	/// </summary>
	public override string ToString()
	{
		return string.Format("HasDealerExpiryTime: {0}, DealerTimeToRefresh: {1}, DealerPurchaseTime: {2}, CarDealerExpiryTime: {3}",
            this.HasDealerExpiryTime, this.DealerTimeToRefresh, this.DealerPurchaseTime, this.CarDealerExpiryTime);
	}
}
