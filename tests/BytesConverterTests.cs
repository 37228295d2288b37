using BytesConverter;
using Xunit;

public class BytesConverterTests
{
    [Fact]
    public void NumbersAndBooleansRoundTripThroughBytes()
    {
        byte[] bytes = new byte[18];
        Assert.True(ToBytes.Convert(bytes, 0, -123456));
        Assert.True(ToBytes.Convert(bytes, 4, 1234.5f));
        Assert.True(ToBytes.Convert(bytes, 8, -9876543210L));
        Assert.True(ToBytes.Convert(bytes, 16, true));
        Assert.True(ToBytes.Convert(bytes, 17, (byte)200));

        Assert.Equal(-123456, FromBytes.ToInt(bytes, 0));
        Assert.Equal(1234.5f, FromBytes.ToSingle(bytes, 4));
        Assert.Equal(-9876543210L, FromBytes.ToLong(bytes, 8));
        Assert.True(FromBytes.ToBool(bytes, 16));
        Assert.Equal((byte)200, FromBytes.ToByte(bytes, 17));
    }

    [Fact]
    public void ConvertIntoTooShortBufferReturnsFalse()
    {
        byte[] bytes = new byte[6];
        Assert.False(ToBytes.Convert(bytes, 3, 7));
        Assert.False(ToBytes.Convert(bytes, 0, 7L));
        Assert.Equal(new byte[6], bytes);
    }
}
