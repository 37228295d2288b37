using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using Xunit;

public class CoreTests
{
    [Fact]
    public void TheGamesOwnUnitTestCasesPass()
    {
        // The string tables come in downloaded bundles, which are not here: give Language the English
        // number suffixes that IntegerExtensions' cases expect.
        var table = (Dictionary<string, string>)typeof(Language)
            .GetField("Table", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        string[] tags = { "THOUSANDS", "MILLIONS", "BILLIONS", "TRILLIONS", "QUADRILLIONS", "QUINTILLIONS",
            "LAHK", "CRORE", "ARAB", "KHARAB", "NEEL", "PADMA", "SHANKH" };
        string[] english = { "K", "M", "B", "T", "P", "E", "L", "CR", "AR", "KH", "NE", "PA", "SH" };
        for (int i = 0; i < tags.Length; i++)
            table["TEXT_" + tags[i] + "_SUFFIX"] = english[i];

        CultureInfo culture = CultureInfo.CurrentCulture;
        int failed = UnitTests.Run();
        table.Clear();
        CultureInfo.CurrentCulture = culture;

        Assert.Equal(0, failed);
        Assert.True(UnitTest.Passed > 10);
    }

    [Fact]
    public void QuadraticThroughThreePointsAndAngleWrapping()
    {
        Vector2[] points = { new Vector2(-1f, 6f), new Vector2(0f, 1f), new Vector2(2f, 3f) };

        Assert.True(Quadratic.CalculateCoefficients(points, out float a, out float b, out float c));
        Assert.Equal(2f, a, 4);
        Assert.Equal(-3f, b, 4);
        Assert.Equal(1f, c, 4);
        Assert.True(Quadratic.ValidateCoefficients(points, a, b, c, 0.001f));
        Assert.Equal(15f, Quadratic.CalculateY(-2f, a, b, c), 3);

        Assert.Equal(370f, MathUtils.EnsureAngleWithin180Degrees(10f, 350f));
        Assert.Equal(64, MathUtils.NextPowerOf2(33));
    }

    [Fact]
    public void ExtensionsChangeTheCallersColourAndReplaceEveryOccurrence()
    {
        Color colour = Color.white;
        colour.Alpha(0.5f);
        Assert.Equal(0.5f, colour.a);

        Assert.Equal("<>a<><>b<>", ",a,;b;".Replace(new[] { ",", ";" }, "<>"));
    }

    [Fact]
    public void LocalSettingsAreKeptPerCategory()
    {
        var audio = new LocalSettings("Options", "Audio");
        audio.SetBool("Music", true);
        audio.SetFloat("Volume", 0.25f);
        audio.SetEnum("Side", TextAnchor.LowerRight);
        audio.SetStringList("Tracks", new List<string> { "intro", "race" });
        audio.Save();

        var again = new LocalSettings("Options", "Audio");
        Assert.True(again.GetBool("Music"));
        Assert.Equal(0.25f, again.GetFloat("Volume"));
        Assert.Equal(TextAnchor.LowerRight, again.GetEnum<TextAnchor>("Side"));
        Assert.Equal(new List<string> { "intro", "race" }, again.GetStringList("Tracks"));
        Assert.False(new LocalSettings("Options", "Video").GetBool("Music"));
        Assert.Equal(7, again.GetInt("Missing", 7));
    }
}
