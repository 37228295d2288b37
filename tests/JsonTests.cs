using Xunit;

public class JsonTests
{
    [Fact]
    public void AndroidPermissionResultJsonFromJavaSetsTheResult()
    {
        var granter = AndroidPermissionGranter.CreateInstance();
        var result = new WrappedValue<bool>(false);

        var request = granter.GrantPermission(result, AndroidPermission.AccessFineLocation);
        Assert.True(request.MoveNext());

        granter.SendMessage("CallbackFromJava", "[{\"PermissionInt\":0,\"Granted\":true}]");

        Assert.False(request.MoveNext());
        Assert.True(result.Value);
    }
}
