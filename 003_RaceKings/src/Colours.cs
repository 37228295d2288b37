/*
 * Holds fixed colours for car classes, rarities and bronze, silver and gold, and maps class or
 * rarity values to them. Both lookups take either a string or an enum value. The string class
 * lookup does the matching, and the enum overload calls it. Any value that matches no case gets a
 * new half-transparent black colour.
 */
using UnityEngine;

public static class Colours 
{
    public static Color ClassSColour = new Color(0.964f, 0.282f, 0.282f, 1f);
    public static Color ClassAColour = new Color(1.0f, 0.8f, 0f, 1f);
    public static Color ClassBColour = new Color(0f, 0.688f, 1f, 1f);
    public static Color ClassCColour = new Color(0f, 1.0f, 0.658f, 1f);

    public static Color CommonRarityColour =      new Color(1f, 1f, 1f, 1f);
    public static Color UncommonRarityColour =    new Color(0f, 0.847f, 0f, 1f);
    public static Color RareRarityColour =        new Color(0f, 0.835f, 1f, 1f);
    public static Color LegendaryRarityColour =   new Color(1f, 0.764f, 0f, 1f);

    public static Color Bronze = new Color(0.803f, 0.498f, 0.196f);
    public static Color Silver = new Color(0.753f, 0.753f, 0.753f);
    public static Color Gold = new Color(0.831f, 0.686f, 0.216f);

    public static Color GetClassColour(string carClass)
    {
        // Normalises case and surrounding whitespace so that input like " a" still matches "A". A
        // null string throws here before the switch runs.
        carClass = carClass.ToUpperInvariant().Trim();

        switch (carClass)
        {
            case "S":   return ClassSColour;
            case "A":   return ClassAColour;
            case "B":   return ClassBColour;
            case "C":   return ClassCColour;
            // A new Color is built on each call for unknown classes, e.g. "D" or "".
            default:    return new Color(0f, 0f, 0f, 0.5f);
        }
    }

    /// <summary>
    /// Convenience overload to avoid having to .ToString() when calling from inside Car.Carclass
    /// </summary>
    public static Color GetClassColour(CarPerformanceParams.CarClass carClass)
    {
        // Passes the enum member's name, so only members named S, A, B or C get a class colour.
        return GetClassColour(carClass.ToString());
    }

    public static Color GetRarityColour(string rarity)
    {
        Car.Rarity c = Car.Rarity.Common;
        EnumUtils.TryParse(rarity, out c);
        return GetRarityColour(c);
    }
    public static Color GetRarityColour(Car.Rarity rarity)
    {
        switch(rarity){
            case Car.Rarity.Common          : return CommonRarityColour;
            case Car.Rarity.Uncommon        : return UncommonRarityColour;
            case Car.Rarity.Rare            : return RareRarityColour;
            case Car.Rarity.Legendary       : return LegendaryRarityColour;
            // Rarity values outside the four named members fall through to half-transparent black.
            default                         : return new Color(0f, 0f, 0f, 0.5f);
        }
    }
}
