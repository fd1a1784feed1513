using DallaRo.Network.Server.DataBase.Tools;
using VeldaNo.DB;
using Xunit;

public class VeldaNoTests
{
    [Fact]
    public void GetMD5GivesTheUppercaseHexDigest()
    {
        Assert.Equal("900150983CD24FB0D6963F7D28E17F72", MD5Tool.GetMD5("abc"));
    }
}
