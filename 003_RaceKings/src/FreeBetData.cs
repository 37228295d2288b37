public class FreeBetData
{
	public int Bet;
	public int Quantity;
	public long ExpiryDate;
}
