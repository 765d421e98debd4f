/*
 * Exercises the pac8026W wrapper: library info, digital outputs echoed on the inputs, analog
 * outputs read back and seen on the matching inputs, UTF-16 decoding, and the codes returned for
 * bad slots, channels and ranges. Each fact calls Init on its own slot first.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using pac8026WNet;
using Xunit;

// Slot 7 is never made ready.
public class Pac8026WTests
{
    [Fact]
    public void LibraryAndModuleInfo()
    {
        Assert.Equal(0, pac8026W.Init(0));
        string date = pac8026W.LibDate();
        Assert.Matches(new Regex(@"^[A-Z][a-z]{2} [ \d]\d \d{4}$"), date);
        Assert.DoesNotContain('\0', date);
        Assert.True(pac8026W.LibVersion() > 0);
        Assert.True(pac8026W.FirmwareVersion(0) > 0);
    }

    [Fact]
    public void DigitalOutputSeenThroughReadDIO()
    {
        Assert.Equal(0, pac8026W.Init(1));
        // Only the low 8 bits count. 0x105 keeps 0x05, setting bit 1 gives 0x07, and clearing bit
        // 0 leaves 0x06.
        pac8026W.WriteDO(1, 0x105);
        pac8026W.WriteDOBit(1, 1, 1);
        pac8026W.WriteDOBit(1, 0, 0);
        short di = 0, dout = 0;
        byte[] diBits = new byte[8], doBits = new byte[8];
        Assert.Equal(0, pac8026W.ReadDIO(1, ref di, ref dout, diBits, doBits));
        Assert.Equal(0x06, dout);
        Assert.Equal(0x06, di);
        // Bit arrays hold one byte per channel, lowest channel first.
        Assert.Equal(new byte[] { 0, 1, 1, 0, 0, 0, 0, 0 }, diBits);
        Assert.Equal(diBits, doBits);
        Assert.Equal(0, pac8026W.ReadDIO(1, ref di, ref dout, null, doBits));
    }

    [Fact]
    public void AnalogOutputReadBackAndSeenByTheWiredBackInput()
    {
        Assert.Equal(0, pac8026W.Init(2));
        Assert.Equal(0, pac8026W.AO(2, 0, 1, 2.5f));
        Assert.Equal(2.5f, pac8026W.AOReadback(2, 0));
        // With range 1, an output of 2.5 reads back as 16384, half of 32768. The input in range 0
        // sees it as 8192, and range 3 halves the reading to 1250.
        Assert.Equal(16384, pac8026W.AOHexReadback(2, 0));
        Assert.Equal(2500, pac8026W.ReadAI(2, 0, 0));
        Assert.Equal(8192, pac8026W.ReadAIHex(2, 0, 0));
        Assert.Equal(1250, pac8026W.ReadAI(2, 0, 3));

        // Hex -32767 written with range 0 reads back as -10.
        Assert.Equal(0, pac8026W.AOHex(2, 1, 0, -32767));
        Assert.Equal(-10f, pac8026W.AOReadback(2, 1));
        Assert.Equal(-32767, pac8026W.ReadAIHex(2, 1, 0));
        Assert.Equal(0, pac8026W.ReadAI(2, 5, 0));

        ushort gain = 0; short offset = 1;
        pac8026W.ReadAO_GainOffset(2, 0, 0, ref gain, ref offset);
        Assert.Equal((32768, 0), (gain, offset));
        gain = 0;
        Assert.Equal(0, pac8026W.ReadAIRefGainEEP(2, 0, 0, ref gain));
        Assert.Equal(32768, gain);
    }

    [Fact]
    public void Arr2StrDecodesUtf16()
    {
        // Encoding.Unicode is little-endian UTF-16, so Arr2Str is expected to decode that byte
        // order.
        Assert.Equal("8026", pac8026W.Arr2Str(Encoding.Unicode.GetBytes("8026")));
    }

    [Fact]
    public void ErrorPaths()
    {
        // Slot 8 is rejected, and slot 7 fails every call. ReadAI returns -32768 there, and the
        // failed EEPROM read leaves gain untouched.
        Assert.True(pac8026W.Init(8) < 0);
        Assert.True(pac8026W.AO(7, 0, 0, 1f) < 0);
        Assert.Equal(-32768, pac8026W.ReadAI(7, 0, 0));
        ushort gain = 7;
        Assert.True(pac8026W.ReadAIRefGainEEP(7, 0, 0, ref gain) < 0);
        Assert.Equal(7, gain);

        Assert.Equal(0, pac8026W.Init(3));
        Assert.Equal(0, pac8026W.AO(3, 0, 0, 1f));
        // Each rejected AO leaves the earlier output of 1.0 in place, as the final readback shows.
        Assert.True(pac8026W.AO(3, 0, 2, 3f) < 0);
        Assert.True(pac8026W.AO(3, 2, 0, 1f) < 0);
        Assert.True(pac8026W.AO(3, 0, 4, 1f) < 0);
        Assert.Equal(1f, pac8026W.AOReadback(3, 0));
    }
}
