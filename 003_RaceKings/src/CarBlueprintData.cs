/// <summary>
/// Plain data record holding a car variant's blueprint piece progress and win count.
/// </summary>
public class CarBlueprintData
{
    public CarInventoryItem CarVariant;
    public int Pieces;
    public int PiecesRequired;
    public int TimesWon;
    public bool IsHidden;
}
