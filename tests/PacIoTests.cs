/*
 * Drives PAC_IO calls against one module per slot and checks what reads back. It covers digital
 * outputs mirrored on the inputs, high and low latches, rising-edge counters, analog outputs seen
 * on the inputs, power-on and safe values, separate local and remote addresses, and rejected
 * arguments. The _MF variants are mixed with the plain ones to show they share the same module
 * state.
 */
using System;
using PACNET;
using Xunit;

// Each test works on a slot of its own; the stand-in keeps every module for the whole run.
public class PacIoTests
{
    static readonly IntPtr port = IntPtr.Zero;

    [Fact]
    public void DigitalOutputReadBackAsDOAndDI()
    {
        uint di = 0, dout = 0;
        // The mask is cut to 8 channels, so 0x1A5 becomes 0xA5. Setting bit 1 gives 0xA7, and
        // clearing bit 0 leaves 0xA6.
        Assert.True(PAC_IO.WriteDO(port, 10, 8, 0x1A5));
        Assert.True(PAC_IO.WriteDOBit(port, 10, 8, 1, 1));
        Assert.True(PAC_IO.WriteDOBit(port, 10, 8, 0, 0));
        Assert.True(PAC_IO.ReadDO(port, 10, 8, ref dout));
        Assert.Equal(0xA6u, dout);
        // The inputs read whatever the outputs hold.
        Assert.True(PAC_IO.ReadDI(port, 10, 8, ref di));
        Assert.Equal(0xA6u, di);
        // The DI side is cut to 4 channels, turning 0xA6 into 0x6, while the DO side keeps all 8.
        Assert.True(PAC_IO.ReadDIO(port, 10, 4, 8, ref di, ref dout));
        Assert.Equal((0x6u, 0xA6u), (di, dout));

        Assert.True(PAC_IO.WriteDO_MF(port, 10, 16, 0x8001));
        Assert.True(PAC_IO.ReadDO_MF(port, 10, 16, ref dout));
        Assert.True(PAC_IO.ReadDI_MF(port, 10, 16, ref di));
        Assert.Equal((0x8001u, 0x8001u), (di, dout));
        // Here the DO side has a single channel, so 0x8001 shows as 0x1 there.
        Assert.True(PAC_IO.ReadDIO_MF(port, 10, 16, 1, ref di, ref dout));
        Assert.Equal((0x8001u, 0x1u), (di, dout));
    }

    [Fact]
    public void LatchesRecordHighAndLowUntilCleared()
    {
        uint high = 0, low = 0, dout = 0;
        Assert.True(PAC_IO.WriteDO(port, 11, 4, 0x1));
        // Clearing starts the latches from the current levels, 0x1. The later pulse on bit 1 adds
        // it to the high latch, giving 0x3. Bits 1 to 3 were low at some point, giving 0xE for the
        // low latch.
        Assert.True(PAC_IO.ClearDILatch(port, 11));
        Assert.True(PAC_IO.WriteDO(port, 11, 4, 0x3));
        Assert.True(PAC_IO.WriteDO(port, 11, 4, 0x1));
        Assert.True(PAC_IO.ReadDILatch(port, 11, 4, 1, ref high));
        Assert.True(PAC_IO.ReadDILatch(port, 11, 4, 0, ref low));
        Assert.Equal((0x3u, 0xEu), (high, low));

        Assert.True(PAC_IO.ClearDIOLatch(port, 11));
        // No writes follow this clear, so the high latch equals the current level, 0x1.
        Assert.True(PAC_IO.ReadDIOLatch(port, 11, 4, 4, 1, ref high, ref dout));
        Assert.Equal((0x1u, 0x1u), (high, dout));
        Assert.True(PAC_IO.ReadDIOLatch(port, 11, 4, 2, 0, ref low, ref dout));
        Assert.Equal((0xEu, 0x2u), (low, dout));
    }

    [Fact]
    public void CountersCountRisingEdgesUntilCleared()
    {
        uint count = 0;
        int overflow = -1;
        // Each pass raises bit 2 once. Bit 0 rises only on the very first write, from 0.
        for (int i = 0; i < 3; i++)
        {
            Assert.True(PAC_IO.WriteDO(port, 12, 8, 0x5));
            Assert.True(PAC_IO.WriteDO(port, 12, 8, 0x1));
        }
        Assert.True(PAC_IO.ReadDICNT(port, 12, 2, 8, ref count));
        Assert.Equal(3u, count);
        Assert.True(PAC_IO.ReadDICNT_MF(port, 12, 0, 8, ref count));
        Assert.Equal(1u, count);
        // ReadCNT reads the same counter that ReadDICNT reports for that channel.
        Assert.True(PAC_IO.ReadCNT(port, 12, 2, ref count));
        Assert.Equal(3u, count);
        Assert.True(PAC_IO.ReadCNTOverflow(port, 12, 2, ref overflow));
        Assert.Equal(0, overflow);

        Assert.True(PAC_IO.ClearDICNT(port, 12, 2, 8));
        Assert.True(PAC_IO.ReadCNT(port, 12, 2, ref count));
        Assert.Equal(0u, count);
        Assert.True(PAC_IO.ClearCNT(port, 12, 0));
        // After both clears, writing 0x0 then 0x4 gives channel 2 one rising edge, and the fall of
        // bit 0 adds nothing.
        Assert.True(PAC_IO.WriteDO(port, 12, 8, 0x0));
        Assert.True(PAC_IO.WriteDO(port, 12, 8, 0x4));
        Assert.True(PAC_IO.ClearDICNT_MF(port, 12, 0, 8));
        Assert.True(PAC_IO.ReadDICNT(port, 12, 2, 8, ref count));
        Assert.Equal(1u, count);
        Assert.True(PAC_IO.ReadDICNT(port, 12, 0, 8, ref count));
        Assert.Equal(0u, count);
    }

    [Fact]
    public void AnalogOutputReadBackAndSeenByTheInputs()
    {
        float value = 0;
        int hex = 0, channels = 0;
        // The arguments are slot, channel, channel count and value. The inputs see each output on
        // the same channel.
        Assert.True(PAC_IO.WriteAO(port, 13, 0, 4, 5f));
        Assert.True(PAC_IO.WriteAO_MF(port, 13, 3, 4, -2.5f));
        Assert.True(PAC_IO.ReadAO(port, 13, 0, 4, ref value));
        Assert.Equal(5f, value);
        Assert.True(PAC_IO.ReadAI(port, 13, 3, 8, ref value));
        Assert.Equal(-2.5f, value);
        Assert.True(PAC_IO.ReadAIHex(port, 13, 0, 8, ref hex));
        // On the hex scale, 5 maps to 16384 and -2.5 maps to -8192, which is 8192 per 2.5.
        Assert.Equal(16384, hex);

        float[] all = new float[8];
        int[] allHex = new int[8];
        Assert.True(PAC_IO.ReadAIAll(port, 13, all));
        Assert.Equal(new float[] { 5f, 0, 0, -2.5f, 0, 0, 0, 0 }, all);
        Assert.True(PAC_IO.ReadAIAllHex(port, 13, allHex));
        Assert.Equal(new[] { 16384, 0, 0, -8192, 0, 0, 0, 0 }, allHex);
        Array.Clear(all);
        // The Ext form also reports the module's channel count, 8.
        Assert.True(PAC_IO.ReadAIAllExt(port, 13, all, 8, ref channels));
        Assert.Equal((8, -2.5f), (channels, all[3]));
        Assert.True(PAC_IO.ReadAIAllHexExt(port, 13, allHex, 10, ref channels));
        Assert.Equal(16384, allHex[0]);
    }

    [Fact]
    public void PowerOnAndSafeValuesReadBack()
    {
        uint mask = 0;
        float value = 0;
        Assert.True(PAC_IO.WriteModulePowerOnValueDO(port, 14, 8, 0x1F0));
        Assert.True(PAC_IO.ReadModulePowerOnValueDO(port, 14, 8, ref mask));
        // Stored masks are cut to 8 channels, so 0x1F0 keeps 0xF0. The plain and _MF calls store
        // to and read from the same place.
        Assert.Equal(0xF0u, mask);
        Assert.True(PAC_IO.WriteModuleSafeValueDO_MF(port, 14, 8, 0x0F));
        Assert.True(PAC_IO.ReadModuleSafeValueDO(port, 14, 8, ref mask));
        Assert.Equal(0x0Fu, mask);
        Assert.True(PAC_IO.WriteModuleSafeValueDO(port, 14, 8, 0x3));
        Assert.True(PAC_IO.ReadModuleSafeValueDO_MF(port, 14, 8, ref mask));
        Assert.Equal(0x3u, mask);
        Assert.True(PAC_IO.WriteModulePowerOnValueDO_MF(port, 14, 8, 0x5));
        Assert.True(PAC_IO.ReadModulePowerOnValueDO_MF(port, 14, 8, ref mask));
        Assert.Equal(0x5u, mask);

        // These AO values go to channel 1 of 2. Power-on and safe values are kept apart.
        Assert.True(PAC_IO.WriteModulePowerOnValueAO(port, 14, 1, 2, 1.5f));
        Assert.True(PAC_IO.WriteModuleSafeValueAO(port, 14, 1, 2, -3f));
        Assert.True(PAC_IO.ReadModulePowerOnValueAO(port, 14, 1, 2, ref value));
        Assert.Equal(1.5f, value);
        Assert.True(PAC_IO.ReadModuleSafeValueAO(port, 14, 1, 2, ref value));
        Assert.Equal(-3f, value);
        Assert.True(PAC_IO.WriteModulePowerOnValueAO_MF(port, 14, 0, 2, 2f));
        Assert.True(PAC_IO.WriteModuleSafeValueAO_MF(port, 14, 0, 2, 4f));
        Assert.True(PAC_IO.ReadModulePowerOnValueAO(port, 14, 0, 2, ref value));
        Assert.Equal(2f, value);
        Assert.True(PAC_IO.ReadModuleSafeValueAO(port, 14, 0, 2, ref value));
        Assert.Equal(4f, value);
    }

    [Fact]
    public void LocalAndRemoteSlotsAreModulesOfTheirOwn()
    {
        uint local = 0, remote = 0, unit = 0;
        Assert.True(PAC_IO.WriteDO(port, 15, 8, 0x1));
        // PAC_REMOTE_IO(15) and PAC_REMOTE_UNIT(1, 15) address modules distinct from local slot
        // 15, so each read returns only its own write.
        Assert.True(PAC_IO.WriteDO(port, PAC_IO.PAC_REMOTE_IO(15), 8, 0x2));
        Assert.True(PAC_IO.WriteDO(port, PAC_IO.PAC_REMOTE_UNIT(1, 15), 8, 0x4));
        Assert.True(PAC_IO.ReadDO(port, 15, 8, ref local));
        Assert.True(PAC_IO.ReadDO(port, PAC_IO.PAC_REMOTE_IO(15), 8, ref remote));
        Assert.True(PAC_IO.ReadDO(port, PAC_IO.PAC_REMOTE_UNIT(1, 15), 8, ref unit));
        Assert.Equal((0x1u, 0x2u, 0x4u), (local, remote, unit));
    }

    [Fact]
    public void ErrorPaths()
    {
        uint mask = 7, latch = 7;
        float value = 7;
        int channels = 0;
        Assert.True(PAC_IO.WriteDO(port, 16, 8, 0x1));
        // Each of these is rejected: bit 8 of 8 channels, channel counts 33 and 0, channel 2 of 2,
        // the value 10.5, channel 4 of 4, and latch type 2. The failed reads leave their outputs
        // at 7.
        Assert.False(PAC_IO.WriteDOBit(port, 16, 8, 8, 1));
        Assert.False(PAC_IO.WriteDO(port, 16, 33, 0x2));
        Assert.False(PAC_IO.WriteDO(port, 16, 0, 0x2));
        Assert.False(PAC_IO.WriteAO(port, 16, 2, 2, 1f));
        Assert.False(PAC_IO.WriteAO(port, 16, 0, 2, 10.5f));
        Assert.False(PAC_IO.ReadAO(port, 16, 4, 4, ref value));
        Assert.False(PAC_IO.ReadDILatch(port, 16, 8, 2, ref latch));
        Assert.Equal((7u, 7f), (latch, value));
        // The rejected writes left the earlier 0x1 in place.
        Assert.True(PAC_IO.ReadDO(port, 16, 8, ref mask));
        Assert.Equal(0x1u, mask);
        Assert.True(PAC_IO.ReadAO(port, 16, 0, 2, ref value));
        Assert.Equal(0f, value);

        float[] all = { 9, 9, 9, 9, 9, 9, 9 };
        // A buffer of 7 is too short for 8 channels. The call fails and reports 8, and the buffer
        // stays untouched.
        Assert.False(PAC_IO.ReadAIAllExt(port, 16, all, all.Length, ref channels));
        Assert.Equal(8, channels);
        Assert.All(all, v => Assert.Equal(9f, v));
    }
}
