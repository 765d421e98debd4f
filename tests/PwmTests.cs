/*
 * Checks that per-channel PWM settings read back after SavePWMConfig, that synchronized and plain
 * starts show through GetPWMDIOStatus, and that rejected channel, duty and frequency values leave
 * the old settings in place.
 */
using System;
using PACNET;
using Xunit;

public class PwmTests
{
    static readonly IntPtr port = IntPtr.Zero;

    [Fact]
    public void SettingsReadBack()
    {
        float duty = 0;
        uint freq = 0;
        int mode = 0, count = 0;
        short config = 0;
        // Slot 1, channel 2 gets duty 37.5, frequency 1000, mode 1, trigger config 3 and pulse
        // count 500. Each Get must return the same value.
        Assert.True(PWM.SetPWMDuty(port, 1, 2, 37.5f));
        Assert.True(PWM.SetPWMFrequency(port, 1, 2, 1000));
        Assert.True(PWM.SetPWMMode(port, 1, 2, 1));
        Assert.True(PWM.SetPWMDITriggerConfig(port, 1, 2, 3));
        Assert.True(PWM.SetPWMPulseCount(port, 1, 2, 500));
        Assert.True(PWM.SavePWMConfig(port, 1));
        Assert.True(PWM.GetPWMDuty(port, 1, 2, ref duty));
        Assert.True(PWM.GetPWMFrequency(port, 1, 2, ref freq));
        Assert.True(PWM.GetPWMMode(port, 1, 2, ref mode));
        Assert.True(PWM.GetPWMDITriggerConfig(port, 1, 2, ref config));
        Assert.True(PWM.GetPWMPulseCount(port, 1, 2, ref count));
        Assert.Equal((37.5f, 1000u, 1, (short)3, 500), (duty, freq, mode, config, count));
    }

    [Fact]
    public void StartAndSyncStartSeenThroughDIOStatus()
    {
        byte[] pwm = new byte[8], di = new byte[8];
        short sync = 0;
        // Only channels 1 and 6 join the sync group, so SyncPWMStart starts just those two. The DI
        // bits mirror the PWM outputs.
        Assert.True(PWM.SetPWMSynChannel(port, 2, 1, 1));
        Assert.True(PWM.SetPWMSynChannel(port, 2, 6, 1));
        Assert.True(PWM.GetPWMSynChannel(port, 2, 6, ref sync));
        Assert.Equal(1, sync);
        Assert.True(PWM.SyncPWMStart(port, 2, 1));
        Assert.True(PWM.GetPWMDIOStatus(port, 2, pwm, di));
        Assert.Equal(new byte[] { 0, 1, 0, 0, 0, 0, 1, 0 }, pwm);
        Assert.Equal(pwm, di);

        // A plain start runs all 8 channels. Either array may be null when that side is not
        // wanted.
        Assert.True(PWM.SetPWMStart(port, 2, 1));
        Assert.True(PWM.GetPWMDIOStatus(port, 2, pwm, null));
        Assert.All(pwm, b => Assert.Equal(1, b));
        Assert.True(PWM.SetPWMStart(port, 2, 0));
        Assert.True(PWM.GetPWMDIOStatus(port, 2, null, di));
        Assert.All(di, b => Assert.Equal(0, b));
    }

    [Fact]
    public void ErrorPaths()
    {
        float duty = 0;
        uint freq = 0;
        Assert.True(PWM.SetPWMDuty(port, 3, 0, 50f));
        Assert.True(PWM.SetPWMFrequency(port, 3, 0, 10));
        // Channel 8, duty 101 and frequency 0 are rejected, and the earlier 50 and 10 stay.
        Assert.False(PWM.SetPWMDuty(port, 3, 8, 50f));
        Assert.False(PWM.SetPWMDuty(port, 3, 0, 101f));
        Assert.False(PWM.SetPWMFrequency(port, 3, 0, 0));
        Assert.True(PWM.GetPWMDuty(port, 3, 0, ref duty));
        Assert.True(PWM.GetPWMFrequency(port, 3, 0, ref freq));
        Assert.Equal((50f, 10u), (duty, freq));
    }
}
