/*
 * Prints the pac8026W library version and date, drives slot 1 through pac8026W and slot 2 through
 * PAC_IO, sends one command on COM1 and prints the reply, starts PWM on slot 3, and prints the
 * PACNET folder. The steps run once, in order.
 */
using System;
using pac8026WNet;
using PACNET;

namespace example
{
    class Program
    {
        static void Main()
        {
            Console.WriteLine("pac8026W library " + pac8026W.LibVersion() + ", " + pac8026W.LibDate());
            Console.WriteLine("Init slot 1: " + pac8026W.Init(1));
            pac8026W.WriteDO(1, 0x05);
            short diVal = 0, doVal = 0;
            // Null bit arrays are accepted here, because only the two masks are wanted.
            pac8026W.ReadDIO(1, ref diVal, ref doVal, null, null);
            Console.WriteLine("slot 1 DO 0x" + doVal.ToString("X2") + ", DI 0x" + diVal.ToString("X2"));

            UInt32 di = 0;
            float ai = 0;
            // The arguments are port, slot, channel count and mask. The tests also pass
            // IntPtr.Zero as the port.
            PAC_IO.WriteDO(IntPtr.Zero, 2, 8, 0xA5);
            PAC_IO.ReadDI(IntPtr.Zero, 2, 8, ref di);
            PAC_IO.WriteAO(IntPtr.Zero, 2, 0, 8, 2.5f);
            PAC_IO.ReadAI(IntPtr.Zero, 2, 0, 8, ref ai);
            Console.WriteLine("slot 2 DI 0x" + di.ToString("X2") + ", AI " + ai + " V");

            IntPtr port = UART.Open("COM1,9600,N,8,1");
            byte[] result = new byte[64];
            UART.SendCmd(port, MISC.AnsiString("$01M"), result);
            // WideString keeps NUL characters, so TrimEnd drops the unused tail of the 64-byte
            // buffer.
            Console.WriteLine("COM1 reply: " + MISC.WideString(result).TrimEnd('\0'));
            UART.Close(port);

            byte[] pwmBits = new byte[8];
            byte[] diBits = new byte[8];
            PWM.SetPWMDuty(IntPtr.Zero, 3, 0, 50f);
            // A start value of 1 starts every PWM channel of the slot.
            PWM.SetPWMStart(IntPtr.Zero, 3, 1);
            PWM.GetPWMDIOStatus(IntPtr.Zero, 3, pwmBits, diBits);
            Console.WriteLine("slot 3 PWM outputs " + string.Join("", pwmBits) + ", DI " + string.Join("", diBits));

            Console.WriteLine("PACNET folder: " + MISC.GetAppPath());
        }
    }
}
