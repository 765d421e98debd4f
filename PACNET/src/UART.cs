/*
 * Wraps the native UART calls as static P/Invoke declarations built around a port handle. Open
 * turns the connection string into a zero-terminated ASCII byte array and returns the native
 * handle. Every other call, including Close, takes that handle as hPort. Plain Send, Recv, SendCmd
 * and SetTerminator pass byte arrays with no length, while the Bin and Ext variants pass explicit
 * in_Len and out_Len counts.
 */
using System;
using System.Runtime.InteropServices;
namespace PACNET
{
  public class UART
  {
      /// <summary>
      /// IN_DATA and OUT_DATA reuse 0 and 1, and the pin group CTS to CD and the CTO_ group both
      /// run 0 to 3. A raw number therefore does not say which group it belongs to. The CTO_ names
      /// match SetTimeOut's ctoType by name.
      /// </summary>
      public const int IN_DATA        = 0x000;
      public const int OUT_DATA       = 0x001;
      public const int CTS    = 0x000;
      public const int DSR    = 0x001;
      public const int RI     = 0x002;
      public const int CD     = 0x003;

      public const int CTO_TIMEOUT_ALL        = 0x000;
      public const int CTO_READ_RETRY_TIMEOUT = 0x001;
      public const int CTO_READ_TOTAL_TIMEOUT = 0x002;
      public const int CTO_WRITE_TOTAL_TIMEOUT= 0x003;
      
      [DllImport("PACSDK.dll", EntryPoint = "uart_BinRecv")]
      public static extern Boolean BinRecv(IntPtr hPort, Byte[] buf, uint in_Len);
      
      [DllImport("PACSDK.dll", EntryPoint = "uart_BinSend")]
      public static extern Boolean BinSend(IntPtr hPort, Byte[] buf, uint in_Len);
      
      [DllImport("PACSDK.dll", EntryPoint = "uart_BinSendCmd")]
      public static extern Boolean BinSendCmd(IntPtr hPort, Byte[] ByteCmd, uint in_Len, Byte[] ByteResult, uint out_Len);
        
      [DllImport("PACSDK.dll", EntryPoint = "uart_Close")]
      public static extern Boolean Close(IntPtr hPort);

      [DllImport("PACSDK.dll", EntryPoint = "uart_EnableCheckSum")]
      public static extern void EnableCheckSum(IntPtr hPort, Boolean bEnable);
      
      [DllImport("PACSDK.dll", EntryPoint = "uart_GetDataSize")]
      public static extern UInt32 GetDataSize(IntPtr hPort, int data_type);
      
      [DllImport("PACSDK.dll", EntryPoint = "uart_GetLineStatus")]
      public static extern UInt32 GetLineStatus(IntPtr hPort, int pin);
      
      /// <summary>
      /// Takes the connection string as bytes. Callers go through Open, which supplies the
      /// zero-terminated ASCII form.
      /// </summary>
      [DllImport("PACSDK.dll", EntryPoint = "uart_Open")]
      private static extern IntPtr _uart_Open(Byte[] ConnectionString);
      
      /// <summary>
      /// [In, Out] copies the array back after the call. Because no length is passed, buf must
      /// already be large enough for whatever native code writes.
      /// </summary>
      [DllImport("PACSDK.dll", EntryPoint = "uart_Recv")]
      public static extern Boolean Recv(IntPtr hPort, [In, Out]Byte[] buf);
      
      [DllImport("PACSDK.dll", EntryPoint = "uart_Send")]
      public static extern Boolean Send(IntPtr hPort, Byte[] buf);
      
      [DllImport("PACSDK.dll", EntryPoint = "uart_SendCmd")]
      public static extern Boolean SendCmd(IntPtr hPort, Byte[] cmd, [In, Out]Byte[] szResult);
      
      [DllImport("PACSDK.dll", EntryPoint = "uart_SetTerminator")]
      public static extern void SetTerminator(IntPtr hPort, Byte[] szTerm);
      
      [DllImport("PACSDK.dll", EntryPoint = "uart_SetTimeOut")]
      public static extern void SetTimeOut(IntPtr hPort, UInt32 msec, int ctoType);
      
      [DllImport("PACSDK.dll", EntryPoint = "uart_RecvExt")]
      public static extern Boolean RecvExt(IntPtr hPort, Byte[] buf, uint in_Len);
      
      [DllImport("PACSDK.dll", EntryPoint = "uart_SendExt")]
      public static extern Boolean SendExt(IntPtr hPort, Byte[] buf, uint out_Len);

      [DllImport("PACSDK.dll", EntryPoint = "uart_SendCmdExt")]
      public static extern Boolean SendCmdExt(IntPtr hPort, Byte[] ByteCmd, uint in_Len, Byte[] ByteResult, uint out_Len);

      /// <summary>
      /// Any non-ASCII character in the string becomes '?' before it reaches native code.
      /// </summary>
      public static IntPtr Open(string ConnectionString)
      {
          return _uart_Open(MISC.AnsiString(ConnectionString));
      }      
    }
}
