/*
 * Checks the MISC path helpers, the ANSI and wide string pair used for UART buffers, and the
 * PAC_IO remote-address and bit helpers.
 */
using System;
using System.IO;
using PACNET;
using Xunit;

public class MiscTests
{
    [Fact]
    public void AppPathIsTheFolderOfPacnetAndCurrentDirectoryThatOfTheExecutable()
    {
        // GetAppPath gives the folder of the assembly that holds MISC, not the folder of the
        // executable.
        Assert.Equal(Path.GetDirectoryName(typeof(MISC).Assembly.Location), MISC.GetAppPath());
        Assert.Equal(Path.GetDirectoryName(Environment.ProcessPath), MISC.GetCurrentDirectory());
    }

    [Fact]
    public void AnsiStringThenWideStringRoundTripsWithTheTerminator()
    {
        byte[] bytes = MISC.AnsiString("COM1");
        Assert.Equal(new byte[] { (byte)'C', (byte)'O', (byte)'M', (byte)'1', 0 }, bytes);
        Assert.Equal("COM1\0", MISC.WideString(bytes));
    }

    [Fact]
    public void RemoteAddressesAndBits()
    {
        // Remote I/O places 0x1000 above the slot, so slot 5 becomes 0x1005. Unit 2, slot 3 packs
        // as 0x100203, with the unit in the second byte.
        Assert.Equal(0x1005, PAC_IO.PAC_REMOTE_IO(5));
        Assert.Equal(0x100203, PAC_IO.PAC_REMOTE_UNIT(2, 3));
        Assert.True(PAC_IO.GetBit(0x4, 2));
        Assert.False(PAC_IO.GetBit(0x4, 1));
    }
}
