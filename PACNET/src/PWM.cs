/*
 * Exposes the PWM module interface of a separate native library as static P/Invoke declarations.
 * Calls are addressed by port handle, slot and, for most of them, an Int16 channel index. Settings
 * come in Set/Get pairs: Set passes the value, and Get returns it through a ref of the same type.
 * Every call returns the native Boolean result.
 */
using System; 
using System.Runtime.InteropServices;      

namespace PACNET
{
  public class PWM
  {      
          #region PWM  
          /// <summary>
          /// Duty is a float and frequency a UInt32, and the matching Get calls return each in that
          /// same type through ref.
          /// </summary>
          [DllImport("PACSDK_PWM.dll", EntryPoint = "pac_SetPWMDuty")]  
          public static extern Boolean SetPWMDuty(IntPtr port, int slot, Int16 chIndex, float duty);
          [DllImport("PACSDK_PWM.dll", EntryPoint = "pac_GetPWMDuty")]
          public static extern Boolean GetPWMDuty(IntPtr port, int slot, Int16 chIndex, ref float duty);


          [DllImport("PACSDK_PWM.dll", EntryPoint = "pac_SetPWMFrequency")]
          public static extern Boolean SetPWMFrequency(IntPtr port, int slot, Int16 chIndex, UInt32 freq);
          [DllImport("PACSDK_PWM.dll", EntryPoint = "pac_GetPWMFrequency")]
          public static extern Boolean GetPWMFrequency(IntPtr port, int slot, Int16 chIndex, ref UInt32 freq);
 
 
          [DllImport("PACSDK_PWM.dll", EntryPoint = "pac_SetPWMMode")]
          public static extern Boolean SetPWMMode(IntPtr port, int slot, Int16 chIndex, int mode);
          [DllImport("PACSDK_PWM.dll", EntryPoint = "pac_GetPWMMode")]
          public static extern Boolean GetPWMMode(IntPtr port, int slot, Int16 chIndex, ref int mode);
 
 
          [DllImport("PACSDK_PWM.dll", EntryPoint = "pac_SetPWMDITriggerConfig")]
          public static extern Boolean SetPWMDITriggerConfig(IntPtr port, int slot, Int16 chIndex, Int16 config);
          [DllImport("PACSDK_PWM.dll", EntryPoint = "pac_GetPWMDITriggerConfig")]
          public static extern Boolean GetPWMDITriggerConfig(IntPtr port, int slot, Int16 chIndex, ref Int16 config);
 
 
          /// <summary>
          /// SetPWMStart and SyncPWMStart take a single slot-wide Int16 enStatus with no channel
          /// index. SetPWMSynChannel and GetPWMSynChannel carry one enStatus per channel.
          /// </summary>
          [DllImport("PACSDK_PWM.dll", EntryPoint = "pac_SetPWMStart")]
          public static extern Boolean SetPWMStart(IntPtr port, int slot, Int16 enStatus);
 
          [DllImport("PACSDK_PWM.dll", EntryPoint = "pac_SetPWMSynChannel")]
          public static extern Boolean SetPWMSynChannel(IntPtr port, int slot, Int16 chIndex, Int16 enStatus); 
          [DllImport("PACSDK_PWM.dll", EntryPoint = "pac_GetPWMSynChannel")]
          public static extern Boolean GetPWMSynChannel(IntPtr port, int slot, Int16 chIndex, ref Int16 enStatus); 
          [DllImport("PACSDK_PWM.dll", EntryPoint = "pac_SyncPWMStart")]
          public static extern Boolean SyncPWMStart(IntPtr port, int slot, Int16 enStatus);
 
 
          [DllImport("PACSDK_PWM.dll", EntryPoint = "pac_SavePWMConfig")]
          public static extern Boolean SavePWMConfig(IntPtr port, int slot);
 
         
          /// <summary>
          /// Both byte arrays are pinned and passed with no length, so each must be allocated large
          /// enough before the call.
          /// </summary>
          [DllImport("PACSDK_PWM.dll", EntryPoint = "pac_GetPWMDIOStatus")]
          public static extern Boolean GetPWMDIOStatus(IntPtr port, int slot, Byte[] pwmBitArr, Byte[]diBitArr);


	/// <summary>
	/// Pulse count is an int, passed by value to set it and through ref to read it, the same way as
	/// mode.
	/// </summary>
	[DllImport("PACSDK_PWM.dll", EntryPoint = "pac_SetPWMPulseCount")]
          public static extern Boolean SetPWMPulseCount(IntPtr port, int slot, Int16 chIndex, int cnt);
          [DllImport("PACSDK_PWM.dll", EntryPoint = "pac_GetPWMPulseCount")]
          public static extern Boolean GetPWMPulseCount(IntPtr port, int slot, Int16 chIndex, ref int cnt);
          #endregion

  }
}
