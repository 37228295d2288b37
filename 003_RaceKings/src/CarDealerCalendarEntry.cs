/// <summary>
/// This is information about a Car to be displayed on the Garage Dealer screen
/// </summary>
public class CarDealerCalendarEntry {

    public string EventName;
    public string Model;
    public string Rarity;
    /// <summary>
    /// StartDate and EndDate are raw long values, and ToString prints them unformatted.
    /// </summary>
    public long StartDate;
    public long EndDate;

    public CarInventoryItem Variant;

    public override string ToString() {
        return string.Format("EventName: {0}, Model: {1}, Rarity: {2}, StartDate: {3}, EndDate: {4}, Variant: {5}", EventName, Model, Rarity, StartDate, EndDate, Variant);
    }
}
