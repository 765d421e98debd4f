/*
 * Exercises the UART calls on a port that hands back whatever is sent as received data. It checks
 * terminator and checksum handling, binary and length-given transfers carrying zero bytes, queue
 * sizes and line status. It also checks failures on bad ports, bad checksums, timeouts and short
 * buffers.
 */
using System;
using PACNET;
using Xunit;

public class UartTests
{
    /// <summary>
    /// WideString keeps the NULs, so only the text before the first one is compared.
    /// </summary>
    static string Text(byte[] buffer) => MISC.WideString(buffer).Split('\0')[0];

    [Fact]
    public void SendCmdWithOwnTerminatorAndChecksum()
    {
        IntPtr port = UART.Open("COM1,9600,N,8,1");
        Assert.NotEqual(IntPtr.Zero, port);
        UART.SetTerminator(port, MISC.AnsiString("\r\n"));
        UART.EnableCheckSum(port, true);
        UART.SetTimeOut(port, 100, UART.CTO_TIMEOUT_ALL);
        byte[] reply = new byte[64];
        // The echoed command comes back with the terminator and checksum stripped.
        Assert.True(UART.SendCmd(port, MISC.AnsiString("$01M"), reply));
        Assert.Equal("$01M", Text(reply));

        Assert.True(UART.Send(port, MISC.AnsiString("#01")));
        // The queue holds three characters, two checksum characters and the two-byte terminator.
        Assert.Equal(3u + 2 + 2, UART.GetDataSize(port, UART.IN_DATA));
        UART.EnableCheckSum(port, false);
        // With checksum off, the two checksum characters stay in the received text.
        Assert.True(UART.Recv(port, reply));
        Assert.Equal("#0184", Text(reply));
        Assert.True(UART.Close(port));
    }

    [Fact]
    public void BinaryAndLengthGivenRoundTrips()
    {
        IntPtr port = UART.Open("COM2");
        byte[] data = { 1, 0, 2, 0 }, reply = new byte[4];
        Assert.True(UART.BinSend(port, data, 4));
        Assert.True(UART.BinRecv(port, reply, 4));
        Assert.Equal(data, reply);
        Array.Clear(reply);
        // Only 3 bytes go out and come back, so the fourth byte of the cleared reply stays 0.
        Assert.True(UART.BinSendCmd(port, data, 3, reply, 3));
        Assert.Equal(new byte[] { 1, 0, 2, 0 }, reply);

        byte[] line = new byte[8];
        Assert.True(UART.SendExt(port, data, 3));
        Assert.True(UART.RecvExt(port, line, 8));
        Assert.Equal(new byte[] { 1, 0, 2, 0, 0, 0, 0, 0 }, line);
        // Only the first 2 bytes are sent, so 9 never comes back and position 2 reads 0.
        Assert.True(UART.SendCmdExt(port, new byte[] { 0, 7, 9 }, 2, line, 8));
        Assert.Equal(new byte[] { 0, 7, 0 }, line[..3]);
        Assert.True(UART.Close(port));
    }

    [Fact]
    public void DataSizeAndLineStatus()
    {
        IntPtr port = UART.Open("COM3,115200,E,7,2");
        Assert.Equal(0u, UART.GetDataSize(port, UART.IN_DATA));
        Assert.True(UART.Send(port, MISC.AnsiString("AB")));
        Assert.True(UART.Send(port, MISC.AnsiString("C")));
        // Each Send adds a one-byte terminator, so AB plus 1 and C plus 1 make 5. Recv takes one
        // line, leaving 2.
        Assert.Equal(5u, UART.GetDataSize(port, UART.IN_DATA));
        Assert.Equal(0u, UART.GetDataSize(port, UART.OUT_DATA));
        byte[] reply = new byte[16];
        Assert.True(UART.Recv(port, reply));
        Assert.Equal(2u, UART.GetDataSize(port, UART.IN_DATA));
        Assert.Equal(1u, UART.GetLineStatus(port, UART.CTS));
        Assert.Equal(1u, UART.GetLineStatus(port, UART.DSR));
        Assert.Equal(1u, UART.GetLineStatus(port, UART.CD));
        Assert.Equal(0u, UART.GetLineStatus(port, UART.RI));
        Assert.True(UART.Close(port));
    }

    [Fact]
    public void ErrorPaths()
    {
        Assert.Equal(IntPtr.Zero, UART.Open(""));
        Assert.Equal(IntPtr.Zero, UART.Open("LPT1"));
        Assert.False(UART.Close(IntPtr.Zero));

        IntPtr port = UART.Open("COM4");
        byte[] reply = new byte[16];
        Assert.True(UART.Send(port, MISC.AnsiString("$01M")));
        UART.EnableCheckSum(port, true);
        // The line was sent without a checksum, so it fails the check and is dropped from the
        // queue.
        Assert.False(UART.Recv(port, reply));
        Assert.Equal(0u, UART.GetDataSize(port, UART.IN_DATA));
        UART.SetTimeOut(port, 100, UART.CTO_READ_TOTAL_TIMEOUT);
        var waited = System.Diagnostics.Stopwatch.StartNew();
        // On an empty queue, Recv waits out the 100 ms read timeout before failing. The 90 ms
        // bound leaves room for timer slack.
        Assert.False(UART.Recv(port, reply));
        Assert.True(waited.ElapsedMilliseconds >= 90);
        UART.SetTimeOut(port, 0, UART.CTO_TIMEOUT_ALL);

        Assert.True(UART.BinSend(port, new byte[] { 1, 2 }, 2));
        // A short binary read fails and leaves both bytes queued.
        Assert.False(UART.BinRecv(port, reply, 3));
        Assert.Equal(2u, UART.GetDataSize(port, UART.IN_DATA));
        Assert.True(UART.BinRecv(port, reply, 2));

        UART.EnableCheckSum(port, false);
        Assert.True(UART.Send(port, MISC.AnsiString("12345")));
        // Five characters plus the terminator make 6 queued bytes. A buffer length of 5 fails and
        // keeps them, while 6 succeeds.
        Assert.False(UART.RecvExt(port, reply, 5));
        Assert.Equal(6u, UART.GetDataSize(port, UART.IN_DATA));
        Assert.True(UART.RecvExt(port, reply, 6));
        Assert.True(UART.Close(port));
    }
}
