/// <summary>
/// This is static information about a Car to be displayed on the Garage Dealer screen
/// </summary>
public class DealerSlot {
    public CarInventoryItem Car;
    public int SlotIndex;

    /// <summary>
    /// Text form for logs: the slot index, then the car's own ToString.
    /// </summary>
    public override string ToString() {
        return string.Format("Slot: {0}, Car: {1}", SlotIndex, Car);
    }
}
