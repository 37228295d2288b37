using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

public class DebugTests
{
    static Dictionary<string, bool> Scan(System.Type type)
    {
        var attr = type.GetCustomAttribute<DebuggableClass>(false);
        return attr.GetDebuggableMembers(type).ToDictionary(m => m.Key.Name, m => m.Value);
    }

    [Fact]
    public void DebuggableClassFindsTheMembersThePanelShowsAndEdits()
    {
        var options = Scan(typeof(DebugPanelOptions));
        var editable = new[] { "Opacity", "ShowBackground", "WidthLimit", "HorizontalPosition", "HeightLimit",
            "VerticalPosition", "HorizontalAlignment", "VerticalAlignment" };
        Assert.Equal(editable.Concat(new[] { "PanelSize" }).OrderBy(n => n), options.Keys.OrderBy(n => n));
        Assert.All(editable, name => Assert.True(options[name]));
        Assert.False(options["PanelSize"]);

        Assert.Equal(new Dictionary<string, bool> { { "Hard", true } }, Scan(typeof(CarValue)));
        Assert.Empty(Scan(typeof(NetworkTimeouts)));
    }
}
