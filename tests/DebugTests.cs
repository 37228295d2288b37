using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameSparks.Core;
using ProfileStoreUtils;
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

    static void CallProfileStore(string method, params object[] args)
    {
        typeof(ProfileStore).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
    }

    [Fact]
    public void ProfileStoreBuildsFoldersFromProfileNamesAndDropsEmptyOnes()
    {
        var root = new ProfileFolder { Name = "Root" };
        foreach (var name in new[] { "Cars/Fast/Bugatti", "Cars/Fast/Ferrari", "Cars/Mini", "Fresh" })
        {
            var data = new GSRequestData().AddString("profileName", name).AddString("profileDescription", name + "!");
            CallProfileStore("CreateFolderHierarchy", root, data, name.Split('/'), 0);
        }

        Assert.Equal(new[] { "Fresh" }, root.Profiles.Select(p => p.Name));
        var cars = Assert.Single(root.Children);
        Assert.Equal(new[] { "Mini" }, cars.Profiles.Select(p => p.Name));
        var fast = Assert.Single(cars.Children);
        Assert.Same(cars, fast.Parent);
        Assert.Equal(new[] { "Bugatti", "Ferrari" }, fast.Profiles.Select(p => p.Name));
        Assert.Equal("Cars/Fast/", fast.Profiles[0].Path);
        Assert.Equal("Cars/Fast/Bugatti!", fast.Profiles[0].Description);

        typeof(ProfileStore).GetField("Root", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, root);
        CallProfileStore("RemoveProfileLocally", fast.Profiles[0]);
        Assert.Single(cars.Children);
        CallProfileStore("RemoveProfileLocally", fast.Profiles[0]);
        Assert.Empty(cars.Children);
        Assert.Equal(new[] { "Mini" }, cars.Profiles.Select(p => p.Name));
    }
}
