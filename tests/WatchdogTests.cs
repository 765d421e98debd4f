/*
 * Checks module watchdogs. One left unrefreshed trips, runs the registered callback, forces the
 * stored safe values onto the outputs, and blocks writes until reset. One refreshed within its
 * timeout stays clear. The tests pump MISC.DoEvents before counting callback runs or reading
 * status.
 */
using System;
using System.Threading;
using PACNET;
using Xunit;

public class WatchdogTests
{
    static readonly IntPtr port = IntPtr.Zero;

    [Fact]
    public void UnrefreshedWatchdogTripsToTheSafeValues()
    {
        int calls = 0;
        PAC_CALLBACK_FUNC callback = () => ++calls;
        uint dout = 0;
        float value = 0;
        Assert.True(PAC_IO.WriteModuleSafeValueDO(port, 20, 8, 0x81));
        Assert.True(PAC_IO.WriteModuleSafeValueAO(port, 20, 0, 2, -1.5f));
        Assert.True(PAC_IO.WriteDO(port, 20, 8, 0x3C));
        Assert.True(PAC_IO.WriteAO(port, 20, 0, 2, 7f));
        // After a plain write, the last output source reads 1. Slot 21, never written, reads 0.
        Assert.Equal(1, PAC_IO.GetModuleLastOutputSource(port, 20));
        Assert.True(PAC_IO.InitModuleWDTInterrupt(20, callback));
        Assert.True(PAC_IO.SetModuleWDTInterruptStatus(20, 1));
        Assert.Equal(1, PAC_IO.GetModuleWDTInterruptStatus(20));
        // The arguments are enable, timeout 50 and overwrite 0. Nothing refreshes the watchdog
        // during the 300 ms sleep.
        Assert.True(PAC_IO.SetModuleWDTConfig(port, 20, 1, 50, 0));

        Thread.Sleep(300);
        MISC.DoEvents();
        MISC.DoEvents();
        // Two DoEvents calls still give one run of the callback for the one trip.
        Assert.Equal(1, calls);
        Assert.True(PAC_IO.GetModuleWDTStatus(port, 20));
        Assert.True(PAC_IO.ReadDO(port, 20, 8, ref dout));
        Assert.True(PAC_IO.ReadAO(port, 20, 0, 2, ref value));
        Assert.Equal((0x81u, -1.5f), (dout, value));
        // Source 2 marks outputs set by the watchdog, and writes are refused while it stays
        // tripped.
        Assert.Equal(2, PAC_IO.GetModuleLastOutputSource(port, 20));
        Assert.False(PAC_IO.WriteDO(port, 20, 8, 0x1));
        Assert.False(PAC_IO.WriteAO_MF(port, 20, 0, 2, 1f));

        Assert.True(PAC_IO.ResetModuleWDT(port, 20));
        Assert.False(PAC_IO.GetModuleWDTStatus(port, 20));
        // Disabling the watchdog lets writes through again.
        Assert.True(PAC_IO.SetModuleWDTConfig(port, 20, 0, 50, 0));
        Assert.True(PAC_IO.WriteDO(port, 20, 8, 0x1));
        // Keeps the delegate reachable up to here, while the watchdog may still call it.
        GC.KeepAlive(callback);
    }

    [Fact]
    public void RefreshedWatchdogDoesNotTrip()
    {
        short enabled = 0;
        int timeout = 0, overwrite = 0;
        Assert.Equal(0, PAC_IO.GetModuleLastOutputSource(port, 21));
        Assert.True(PAC_IO.SetModuleWDTConfig(port, 21, 1, 10000, 1));
        Assert.True(PAC_IO.GetModuleWDTConfig(port, 21, ref enabled, ref timeout, ref overwrite));
        Assert.Equal((1, 10000, 1), (enabled, timeout, overwrite));
        Thread.Sleep(50);
        Assert.True(PAC_IO.RefreshModuleWDT(port, 21));
        MISC.DoEvents();
        Assert.False(PAC_IO.GetModuleWDTStatus(port, 21));
        // Disabled again so this slot's watchdog cannot trip after the test.
        Assert.True(PAC_IO.SetModuleWDTConfig(port, 21, 0, 10000, 1));
    }
}
