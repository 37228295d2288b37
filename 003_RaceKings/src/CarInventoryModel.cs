/// <summary>
/// Names, manufacturer and class of a car model, which CarInventoryItem reads for display names and
/// BaseClass; the constructor starts every field as an empty string rather than null.
/// </summary>
public class CarInventoryModel
{
	public string LongName;
	public string ShortName;
	public string Manufacturer;
	public string ManufacturerName;
	public string Class;

	public CarInventoryModel()
	{
		LongName = string.Empty;
		ShortName = string.Empty;
		Manufacturer = string.Empty;
		ManufacturerName = string.Empty;
		Class = string.Empty;
	}

	public override string ToString()
	{
		return string.Format("Manufacturer: {0}, BaseClass: {1}, ManufacturerName: {2}, LongName: {3}, ShortName: {4}", Manufacturer, Class, ManufacturerName, LongName, ShortName);
	}
}
