/*
 * Internal string helpers for native byte buffers. AnsiString matches MISC.AnsiString, and
 * WideString decodes only up to the first zero byte, as found by StringofByte_Len.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
namespace PACNET
{
    class StrConvert
    {
        internal static Byte[] AnsiString([In]string str)
        {
            System.Text.Encoding Ascii = System.Text.Encoding.ASCII;
            System.Text.Encoding Unicode = System.Text.Encoding.Unicode;
            byte[] unic_bytes = Unicode.GetBytes(str);
            byte[] ascii_bytes = System.Text.Encoding.Convert(Unicode, Ascii, unic_bytes);
            byte[] ascii_bytes_end = new byte[ascii_bytes.Length + 1];
            ascii_bytes.CopyTo(ascii_bytes_end, 0);
            return ascii_bytes_end;
        }

        /// <summary>
        /// Counts bytes before the first 0x00, or the whole array if there is none. For example,
        /// {0x41,0x42,0x00,0x43} gives 2.
        /// </summary>
        internal static int StringofByte_Len(Byte[] bytes)
        {
            int length = 0;
            for (int i = 0; i < bytes.Length; i++)
            {
                if (bytes[i] == 0x00) break;
                length++;
                
            }
            return length;
        }

        internal static string WideString(Byte[] CharStr)
        {

            // Encoding.Default follows the system's active code page, unlike the ASCII decoding in
            // MISC.WideString.
            return System.Text.Encoding.Default.GetString(CharStr, 0, StringofByte_Len(CharStr));
      
        }
    }
}
