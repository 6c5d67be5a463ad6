using System.Runtime.InteropServices;
using KNmDchgcBD;
using Xunit;

public class KNmDchgcTests
{
    [Fact]
    public void CallBeforeSetAppserverIsComException()
    {
        var gateway = new KNmDchgc();
        Assert.Throws<COMException>(() => gateway.ProgramLogin(new object[] { "P" }, out _, out _));
    }
}
