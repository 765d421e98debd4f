/*
 * Declares the native I/O module interface as static P/Invoke entry points, plus a few pure
 * helpers. Nearly every call takes a port handle and a slot to pick the module, returns the native
 * result, and hands read values back through ref arguments or caller-allocated arrays. Digital
 * values travel packed in a UInt32 alongside a total channel count, and analog values travel as
 * floats. GetBit tests one bit of such a packed value. PAC_REMOTE_IO and PAC_REMOTE_UNIT only
 * compute int codes from an address and slot, and nothing in this class calls them.
 */
using System;
using System.Runtime.InteropServices;  
namespace PACNET
{
  /// <summary>
  /// Native code calls back through this delegate once it is passed to InitModuleWDTInterrupt. The
  /// marshaled function pointer does not keep the delegate alive, so the caller must hold a
  /// reference for as long as the callback can fire.
  /// </summary>
  public delegate int PAC_CALLBACK_FUNC();
  
  public class PAC_IO
  {        
     
      #region Bit Operation Method

      /// <summary>
      /// The _MF group mirrors calls declared further down without the suffix and uses the same
      /// parameter shapes. Writes pass the value by value, and reads take it by ref so the native
      /// side can fill it.
      /// </summary>
      [DllImport("PACSDK.dll", EntryPoint = "pac_WriteDO_MF")]
      public static extern Boolean WriteDO_MF(IntPtr hPort, int slot, int iDO_TotalCh, UInt32 lDO_Value);

      /// <summary>
      /// Reads both directions in one call, filling lDI_Value and lDO_Value, with iDI_TotalCh and
      /// iDO_TotalCh giving the channel count for each.
      /// </summary>
      [DllImport("PACSDK.dll", EntryPoint = "pac_ReadDIO_MF")]
      public static extern Boolean ReadDIO_MF(IntPtr hPort, int slot, int iDI_TotalCh, int iDO_TotalCh,
                              ref UInt32 lDI_Value, ref UInt32 lDO_Value);

      [DllImport("PACSDK.dll", EntryPoint = "pac_ReadDI_MF")]
      public static extern Boolean ReadDI_MF(IntPtr hPort, int slot, int iDI_TotalCh, ref UInt32 lDI_Value);

      [DllImport("PACSDK.dll", EntryPoint = "pac_ReadDO_MF")]
      public static extern Boolean ReadDO_MF(IntPtr hPort, int slot, int iDO_TotalCh, ref UInt32 lDO_Value);

      /// <summary>
      /// Counter calls address one channel through iChannel but still pass the module's total DI
      /// channel count.
      /// </summary>
      [DllImport("PACSDK.dll", EntryPoint = "pac_ReadDICNT_MF")]
      public static extern Boolean ReadDICNT_MF(IntPtr hPort, int slot, int iChannel, int iDI_TotalCh,
                              ref UInt32 lCounter_Value);

      [DllImport("PACSDK.dll", EntryPoint = "pac_ClearDICNT_MF")]
      public static extern Boolean ClearDICNT_MF(IntPtr hPort, int slot, int iChannel, int iDI_TotalCh);

      /// <summary>
      /// Power-on and safe values come as Read/Write pairs. DO variants use one packed UInt32 for
      /// all channels, while AO variants use one float per iChannel.
      /// </summary>
      [DllImport("PACSDK.dll", EntryPoint = "pac_ReadModulePowerOnValueDO_MF")]
      public static extern Boolean ReadModulePowerOnValueDO_MF(IntPtr hPort, int slot, int iDO_TotalCh, ref UInt32 lValue);

      [DllImport("PACSDK.dll", EntryPoint = "pac_WriteModulePowerOnValueDO_MF")]
      public static extern Boolean WriteModulePowerOnValueDO_MF(IntPtr hPort, int slot, int iDO_TotalCh, UInt32 lData);

      [DllImport("PACSDK.dll", EntryPoint = "pac_ReadModuleSafeValueDO_MF")]
      public static extern Boolean ReadModuleSafeValueDO_MF(IntPtr hPort, int slot, int iDO_TotalCh, ref UInt32 lValue);

      [DllImport("PACSDK.dll", EntryPoint = "pac_WriteModuleSafeValueDO_MF")]
      public static extern Boolean WriteModuleSafeValueDO_MF(IntPtr hPort, int slot, int iDO_TotalCh, UInt32 lData);

      /// <summary>
      /// Analog output writes one float per call, to channel iChannel out of iAO_TotalCh.
      /// </summary>
      [DllImport("PACSDK.dll", EntryPoint = "pac_WriteAO_MF")]
      public static extern Boolean WriteAO_MF(IntPtr hPort, int slot, int iChannel, int iAO_TotalCh, float fValue);

      [DllImport("PACSDK.dll", EntryPoint = "pac_WriteModulePowerOnValueAO_MF")]
      public static extern Boolean WriteModulePowerOnValueAO_MF(IntPtr hPort, int slot, int iChannel, int iAO_TotalCh, float fValue);

      [DllImport("PACSDK.dll", EntryPoint = "pac_WriteModuleSafeValueAO_MF")]
      public static extern Boolean WriteModuleSafeValueAO_MF(IntPtr hPort, int slot, int iChannel, int iAO_TotalCh, float fValue);

      #endregion

      #region Callback
      /// <summary>
      /// The delegate is marshaled as an unmanaged function pointer and registered for a slot
      /// alone. Unlike most calls here, no port handle is passed.
      /// </summary>
      [DllImport("PACSDK.dll", EntryPoint = "pac_InitModuleWDTInterrupt")]
      public static extern Boolean InitModuleWDTInterrupt(int slot, PAC_CALLBACK_FUNC f);
      
      /// <summary>
      /// enStatus is an Int16 here and in GetModuleWDTInterruptStatus, which returns it directly
      /// instead of through a ref.
      /// </summary>
      [DllImport("PACSDK.dll", EntryPoint = "pac_SetModuleWDTInterruptStatus")]
      public static extern Boolean SetModuleWDTInterruptStatus(int slot, Int16 enStatus);
      
      [DllImport("PACSDK.dll", EntryPoint = "pac_GetModuleWDTInterruptStatus")]
      public static extern Int16 GetModuleWDTInterruptStatus(int slot);

      #endregion
        
        /// <summary>
        /// Returns an Int16 straight from native code rather than a Boolean.
        /// </summary>
        [DllImport("PACSDK.dll", EntryPoint = "pac_GetModuleLastOutputSource")]
        public static extern Int16 GetModuleLastOutputSource(IntPtr hPort, int slot);
        
        [DllImport("PACSDK.dll", EntryPoint = "pac_GetModuleWDTStatus")]
        public static extern Boolean GetModuleWDTStatus(IntPtr hPort, int slot);
        
        /// <summary>
        /// Fills the three configuration values through refs. SetModuleWDTConfig takes the same
        /// three by value in the same order.
        /// </summary>
        [DllImport("PACSDK.dll", EntryPoint = "pac_GetModuleWDTConfig")]
        public static extern Boolean GetModuleWDTConfig(IntPtr hPort, int slot, ref Int16 enStatus,ref int wdtTimeout,ref int ifWDT_Overwrite);
        
        [DllImport("PACSDK.dll", EntryPoint = "pac_SetModuleWDTConfig")]
        public static extern Boolean SetModuleWDTConfig(IntPtr hPort, int slot, Int16 enStatus, int wdtTimeout, int ifWDT_Overwrite);
        
        [DllImport("PACSDK.dll", EntryPoint = "pac_ResetModuleWDT")]
        public static extern Boolean ResetModuleWDT(IntPtr hPort, int slot);
        
        [DllImport("PACSDK.dll", EntryPoint = "pac_RefreshModuleWDT")]
        public static extern Boolean RefreshModuleWDT(IntPtr hPort, int slot);
        
        /// <summary>
        /// These unsuffixed safe and power-on calls share the parameter lists of the _MF ones
        /// above. They add Read variants for AO that return the float through ref fValue.
        /// </summary>
        [DllImport("PACSDK.dll", EntryPoint = "pac_ReadModuleSafeValueDO")]
        public static extern Boolean ReadModuleSafeValueDO(IntPtr hPort, int slot, int iDO_TotalCh, ref UInt32 lValue);
        
        [DllImport("PACSDK.dll", EntryPoint = "pac_WriteModuleSafeValueDO")]
        public static extern Boolean WriteModuleSafeValueDO(IntPtr hPort, int slot, int iDO_TotalCh, UInt32 lData);
  
        [DllImport("PACSDK.dll", EntryPoint = "pac_ReadModuleSafeValueAO")]
         public static extern Boolean ReadModuleSafeValueAO(IntPtr hPort, int slot, int iChannel, int iAO_TotalCh, ref float fValue);
        
        [DllImport("PACSDK.dll", EntryPoint = "pac_WriteModuleSafeValueAO")]
         public static extern Boolean WriteModuleSafeValueAO(IntPtr hPort, int slot, int iChannel, int iAO_TotalCh, float fValue);
        
        [DllImport("PACSDK.dll", EntryPoint = "pac_WriteModulePowerOnValueDO")]
         public static extern Boolean WriteModulePowerOnValueDO(IntPtr hPort, int slot, int iDO_TotalCh, UInt32 lData);
            
        [DllImport("PACSDK.dll", EntryPoint = "pac_ReadModulePowerOnValueDO")]
         public static extern Boolean ReadModulePowerOnValueDO(IntPtr hPort, int slot, int iDO_TotalCh, ref UInt32 lValue);
        
        [DllImport("PACSDK.dll", EntryPoint = "pac_WriteModulePowerOnValueAO")]
         public static extern Boolean WriteModulePowerOnValueAO(IntPtr hPort, int slot, int iChannel, int iAO_TotalCh, float fValue);
        
        [DllImport("PACSDK.dll", EntryPoint = "pac_ReadModulePowerOnValueAO")]
         public static extern Boolean ReadModulePowerOnValueAO(IntPtr hPort, int slot, int iChannel, int iAO_TotalCh, ref float fValue);

              
      [DllImport("PACSDK.dll", EntryPoint = "pac_WriteDO")]
      public static extern Boolean WriteDO(IntPtr hPort, int slot, int iDO_TotalCh, UInt32 lDO_Value);

      /// <summary>
      /// Writes a single channel: iChannel picks it and iBitValue carries its new value, while
      /// iDO_TotalCh still describes the whole module.
      /// </summary>
      [DllImport("PACSDK.dll", EntryPoint = "pac_WriteDOBit")]
      public static extern Boolean WriteDOBit(IntPtr hPort, int slot, int iDO_TotalCh, int iChannel, int iBitValue);

      [DllImport("PACSDK.dll", EntryPoint = "pac_ReadDO")]
      public static extern Boolean ReadDO(IntPtr hPort, int slot, int iDO_TotalCh, ref UInt32 lDO_Value);

      [DllImport("PACSDK.dll", EntryPoint = "pac_ReadDI")]
      public static extern Boolean ReadDI(IntPtr hPort, int slot, int iDI_TotalCh, ref UInt32 lDI_Value);

      [DllImport("PACSDK.dll", EntryPoint = "pac_ReadDIO")]
      public static extern Boolean ReadDIO(IntPtr hPort, int slot, int iDI_TotalCh, int iDO_TotalCh,
                              ref UInt32 lDI_Value, ref UInt32 lDO_Value);

      /// <summary>
      /// iLatchType is passed through unchanged to native code. ClearDILatch and ClearDIOLatch take
      /// only port and slot.
      /// </summary>
      [DllImport("PACSDK.dll", EntryPoint = "pac_ReadDILatch")]
      public static extern Boolean ReadDILatch(IntPtr hPort, int slot, int iDI_TotalCh, int iLatchType, ref UInt32 lDI_Latch_Value);

      [DllImport("PACSDK.dll", EntryPoint = "pac_ClearDILatch")]
      public static extern Boolean ClearDILatch(IntPtr hPort, int slot);

      [DllImport("PACSDK.dll", EntryPoint = "pac_ReadDIOLatch")]
      public static extern Boolean ReadDIOLatch(IntPtr hPort, int slot, int iDI_TotalCh, int iDO_TotalCh, int iLatchType,
                              ref UInt32 lDI_Latch_Value, ref UInt32 lDO_Latch_Value);

      [DllImport("PACSDK.dll", EntryPoint = "pac_ClearDIOLatch")]
      public static extern Boolean ClearDIOLatch(IntPtr hPort, int slot);

      [DllImport("PACSDK.dll", EntryPoint = "pac_ReadDICNT")]
      public static extern Boolean ReadDICNT(IntPtr hPort, int slot, int iChannel, int iDI_TotalCh, ref UInt32 lCounter_Value);

      [DllImport("PACSDK.dll", EntryPoint = "pac_ClearDICNT")]
      public static extern Boolean ClearDICNT(IntPtr hPort, int slot, int iChannel, int iDI_TotalCh);

      [DllImport("PACSDK.dll", EntryPoint = "pac_WriteAO")]
      public static extern Boolean WriteAO(IntPtr hPort, int slot, int iChannel, int iAO_TotalCh, float fValue);

      [DllImport("PACSDK.dll", EntryPoint = "pac_ReadAO")]
      public static extern Boolean ReadAO(IntPtr hPort, int slot, int iChannel, int iAO_TotalCh, ref float fValue);

      /// <summary>
      /// ReadAI returns the channel as a float, and ReadAIHex returns it as an int through ref.
      /// </summary>
      [DllImport("PACSDK.dll", EntryPoint = "pac_ReadAI")]
      public static extern Boolean ReadAI(IntPtr hPort, int slot, int iChannel, int iAI_TotalCh, ref float fValue);

      [DllImport("PACSDK.dll", EntryPoint = "pac_ReadAIHex")]
      public static extern Boolean ReadAIHex(IntPtr hPort, int slot, int iChannel, int iAI_TotalCh, ref int iValue);

      /// <summary>
      /// The array is pinned and written in place with no length passed, so the caller must size it
      /// for every channel the module reports.
      /// </summary>
      [DllImport("PACSDK.dll", EntryPoint = "pac_ReadAIAll")]
      public static extern Boolean ReadAIAll(IntPtr hPort, int slot, float[] fValue);

      [DllImport("PACSDK.dll", EntryPoint = "pac_ReadAIAllHex")]
      public static extern Boolean ReadAIAllHex(IntPtr hPort, int slot, int[] iValue);

      /// <summary>
      /// Unlike ReadDICNT, ReadCNT, ClearCNT and ReadCNTOverflow take no total channel count. The
      /// overflow value comes back as an int through ref.
      /// </summary>
      [DllImport("PACSDK.dll", EntryPoint = "pac_ReadCNT")]
      public static extern Boolean ReadCNT(IntPtr hPort, int slot, int iChannel, ref UInt32 lCounter_Value);

      [DllImport("PACSDK.dll", EntryPoint = "pac_ClearCNT")]
      public static extern Boolean ClearCNT(IntPtr hPort, int slot, int iChannel);

      [DllImport("PACSDK.dll", EntryPoint = "pac_ReadCNTOverflow")]
      public static extern Boolean ReadCNTOverflow(IntPtr hPort, int slot, int iChannel, ref int iOverflow);

      /// <summary>
      /// The Ext variants also pass Buff_Len, so the native side receives the array size, and they
      /// hand back one more int through ref Channel.
      /// </summary>
      [DllImport("PACSDK.dll", EntryPoint = "pac_ReadAIAllExt")]
      public static extern Boolean ReadAIAllExt(IntPtr hPort, int slot, float[] fValue, int Buff_Len, ref int Channel);

      [DllImport("PACSDK.dll", EntryPoint = "pac_ReadAIAllHexExt")]
      public static extern Boolean ReadAIAllHexExt(IntPtr hPort, int slot, int[] iValue, int Buff_Len, ref int Channel);
      
      /// <summary>
      /// Sets bit 0x1000 on the address, so address 2 gives 0x1002. Only addresses 0 to 0xFFF give
      /// distinct results, because a larger one overlaps the 0x1000 bit.
      /// </summary>
      public static int PAC_REMOTE_IO(int iAddress)
      {
          return 0x1000 | iAddress;
      }

      /// <summary>
      /// Packs 0x100000 | address &lt;&lt; 8 | slot, so address 1 with slot 3 gives 0x100103. Slot
      /// must stay within 0 to 255 and address within 0 to 0xFFF, or the fields run into each
      /// other.
      /// </summary>
      public static int PAC_REMOTE_UNIT(int iAddress, int iSlot)
      {
          return 0x100000 | (iAddress << 8) | iSlot;
      }

      /// <summary>
      /// Value 5 (binary 101) gives true for index 0 and index 2, and false for index 1. C# masks
      /// an int shift count to its low five bits, so index 32 tests bit 0.
      /// </summary>
      public static Boolean GetBit(int value, int index)
      {
          if ((value & (1 << index)) == 0)
              return false;
          else
              return true;
      }
  }
}
