/*
 * Wraps a native library for a slot-addressed I/O module in a static .NET API covering digital
 * output writes, combined digital input and output reads, analog output writes and readbacks, and
 * analog input reads. Each public method passes its arguments unchanged to a matching P/Invoke
 * declaration in NativeMethods and returns the native result as is, so status codes and values are
 * whatever the library reports. Only the string helpers do managed work, turning native byte
 * buffers into text.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace pac8026WNet
{
    public class pac8026W
    {
        //call c++ DLL
        private class NativeMethods
        {
            /// <summary>
            /// Each entry point is bound by its exact export name, and no CallingConvention is
            /// given, so the platform default applies; the parameter types here must match the
            /// native signatures or arguments are marshalled wrongly.
            /// </summary>
            [DllImport("pac_i8026W.dll", EntryPoint = "pac_i8026W_GetLibVersion")]
            public static extern short pac_i8026W_GetLibVersion();

            [DllImport("pac_i8026W.dll", EntryPoint = "pac_i8026W_GetLibDate")]
            public static extern void pac_i8026W_GetLibDate(byte[] libDate);

            [DllImport("pac_i8026W.dll", EntryPoint = "pac_i8026W_GetFirmwareVer")]
            public static extern short pac_i8026W_GetFirmwareVer(int Slot);

            [DllImport("pac_i8026W.dll", EntryPoint = "pac_i8026W_Init")]
            public static extern short pac_i8026W_Init(int Slot);

            [DllImport("pac_i8026W.dll", EntryPoint = "pac_i8026W_WriteDO")]
            public static extern void pac_i8026W_WriteDO(int slot, short doVal);

            [DllImport("pac_i8026W.dll", EntryPoint = "pac_i8026W_WriteDOBit")]
            public static extern void pac_i8026W_WriteDOBit(int slot, int chIndex, short bitVal);

            [DllImport("pac_i8026W.dll", EntryPoint = "pac_i8026W_ReadDIO")]
            public static extern short pac_i8026W_ReadDIO(int slot, ref short diVal, ref short doVal,
                                            Byte[] diBitArr, Byte[] doBitArr);

            [DllImport("pac_i8026W.dll", EntryPoint = "pac_i8026W_WriteAO")]
            public static extern short pac_i8026W_WriteAO(int slot, int chIndex, short gain, float aoData);

            [DllImport("pac_i8026W.dll", EntryPoint = "pac_i8026W_WriteAOHex")]
            public static extern short pac_i8026W_WriteAOHex(int slot, int chIndex, short gain, short hexData);

            [DllImport("pac_i8026W.dll", EntryPoint = "pac_i8026W_ReadbackAO")]
            public static extern float pac_i8026W_ReadbackAO(int slot, int chIndex);

            [DllImport("pac_i8026W.dll", EntryPoint = "pac_i8026W_ReadbackAOHex")]
            public static extern short pac_i8026W_ReadbackAOHex(int slot, int chIndex);

            [DllImport("pac_i8026W.dll", EntryPoint = "pac_i8026W_ReadAO_GainOffset")]
            public static extern void pac_i8026W_ReadAO_GainOffset(int slot, int chIndex, short gain,
                                            ref ushort gainValue, ref short offsetValue);

            [DllImport("pac_i8026W.dll", EntryPoint = "pac_i8026W_ReadAIHex")]
            public static extern short pac_i8026W_ReadAIHex(int slot, int chIndex, short Gain);

            [DllImport("pac_i8026W.dll", EntryPoint = "pac_i8026W_ReadAI")]
            public static extern short pac_i8026W_ReadAI(int slot, int chIndex, short gain);

            [DllImport("pac_i8026W.dll", EntryPoint = "pac_i8026W_ReadAIRefGainEEP")]
            public static extern short pac_i8026W_ReadAIRefGainEEP(int slot, int ch, short Gain, ref ushort GainValue);
        }

        public static short LibVersion()
        {
            return NativeMethods.pac_i8026W_GetLibVersion();
        }

        public static short FirmwareVersion(int slot)
        {
            return NativeMethods.pac_i8026W_GetFirmwareVer(slot);
        }

        public static string LibDate()
        {
            // The buffer is fixed at 32 bytes; AscArr2Str keeps only the text before the first
            // zero byte, so bytes 'A','B',0,… yield "AB", and a buffer with no zero yields all 32
            // characters.
            byte[] ucLibDate = new byte[32];
            NativeMethods.pac_i8026W_GetLibDate(ucLibDate);
            return AscArr2Str(ucLibDate);
        }

        public static short Init(int slot)
        {
            return NativeMethods.pac_i8026W_Init(slot);
        }

        /// <summary>
        /// translate the Asc[] to String
        /// </summary>
        private static string AscArr2Str(byte[] b)
        {
            // Converts the whole buffer from ASCII to UTF-16 and keeps the text before the first
            // '\0', which is where the native text ends.
            return Encoding.Unicode.GetString(Encoding.Convert(Encoding.ASCII, Encoding.Unicode, b)).Split('\0')[0];
        }

        /// <summary>
        /// translate the Unicode[8] to String
        /// </summary>
        public static string Arr2Str(byte[] buffer)
        {
            // Decodes the bytes as UTF-16 little-endian, two bytes per character, so 16 bytes give
            // 8 characters; unlike AscArr2Str, trailing '\0' characters are kept, and a null
            // buffer throws on buffer.Length.
            return new UnicodeEncoding().GetString(buffer, 0, buffer.Length);
        }

        //
        // DO Function
        //

        public static void WriteDO(int slot, short doVal)
        {
            // Sends one value for the whole output port; the native call returns nothing, so no
            // status reaches the caller.
            NativeMethods.pac_i8026W_WriteDO(slot, doVal);
        }

        public static void WriteDOBit(int slot, int chIndex, short bitVal)
        {
            // Sets only the channel chIndex instead of the whole port value written by WriteDO.
            NativeMethods.pac_i8026W_WriteDOBit(slot, chIndex, bitVal);

        }

        //
        // DIO Function
        //

        public static short ReadDIO(int slot, ref short diVal, ref short doVal, Byte[] diBitArr, Byte[] doBitArr)
        {
            // One native call updates the input and output values and both bit arrays together.
            return NativeMethods.pac_i8026W_ReadDIO(slot, ref diVal, ref doVal, diBitArr, doBitArr);
        }

        //
        // AO Function
        //

        public static short AO(int slot, int chIndex, short gain, float aoData)
        {
            // Takes an engineering value as a float, while AOHex takes the raw output code; gain
            // is passed through unchanged in both.
            return NativeMethods.pac_i8026W_WriteAO(slot, chIndex, gain, aoData);
        }

        public static short AOHex(int slot, int chIndex, short gain, short hexData)
        {
            return NativeMethods.pac_i8026W_WriteAOHex(slot, chIndex, gain, hexData);
        }

        public static float AOReadback(int slot, int chIndex)
        {
            // Returns the channel's current output as a float, the readback counterpart of AO.
            return NativeMethods.pac_i8026W_ReadbackAO(slot, chIndex);
        }

        public static short AOHexReadback(int slot, int chIndex)
        {
            // Raw-code counterpart of AOReadback, matching what AOHex writes.
            return NativeMethods.pac_i8026W_ReadbackAOHex(slot, chIndex);
        }

        public static void ReadAO_GainOffset(int slot, int chIndex, short gain, ref ushort gainValue, ref short offsetValue)
        {
            // Results come back only through gainValue and offsetValue, since the native call has
            // no return value.
            NativeMethods.pac_i8026W_ReadAO_GainOffset(slot, chIndex, gain, ref gainValue, ref offsetValue);
        }

        //
        // AI Function
        //

        public static short ReadAIRefGainEEP(int slot, int ch, short Gain, ref ushort GainValue)
        {
            // The gain value is delivered through GainValue, while the returned short is the
            // native call's own result.
            return NativeMethods.pac_i8026W_ReadAIRefGainEEP(slot, ch, Gain, ref GainValue);
        }

        public static short ReadAIHex(int slot, int chIndex, short Gain)
        {
            return NativeMethods.pac_i8026W_ReadAIHex(slot, chIndex, Gain);
        }

        public static short ReadAI(int slot, int chIndex, short gain)
        {
            // Returns a short like ReadAIHex; no scaling or conversion happens in this wrapper.
            return NativeMethods.pac_i8026W_ReadAI(slot, chIndex, gain);
        }
    }
}
