/*
 * Helpers for the SDK wrappers: conversion between .NET strings and 8-bit byte arrays for native
 * calls, a pass-through to the native event pump, and two ways to get a directory. AnsiString
 * produces the zero-terminated byte form that UART.Open passes to native code.
 */
using System;
using System.Runtime.InteropServices;  
using System.IO;      
using System.Reflection;  
using System.Text;      
      
namespace PACNET
{
  public class MISC
  {
      [DllImport("PACSDK.dll", EntryPoint = "pac_DoEvents")]
      public static extern void DoEvents();
  
      [DllImport("coredll.dll", EntryPoint = "GetModuleFileName")]
      private static extern UInt32 GetModuleFileName(IntPtr hModule, StringBuilder lpFileName, int nSize);

      /// <summary>
      /// Any non-ASCII character becomes '?' during the ASCII conversion. The extra array slot
      /// stays zero, so "COM1" yields 5 bytes ending in 0.
      /// </summary>
      public static Byte[] AnsiString([In]string str)
      {
          System.Text.Encoding Ascii = System.Text.Encoding.ASCII;
          System.Text.Encoding Unicode = System.Text.Encoding.Unicode;
          byte[] unic_bytes = Unicode.GetBytes(str);
          byte[] ascii_bytes = System.Text.Encoding.Convert(Unicode, Ascii, unic_bytes);
          byte[] ascii_bytes_end = new byte[ascii_bytes.Length + 1];
          ascii_bytes.CopyTo(ascii_bytes_end, 0);
          return ascii_bytes_end;      
      }
        
      public static string WideString(Byte[] CharStr)
      {  
          System.Text.Encoding Ascii = System.Text.Encoding.ASCII;

          // ASCII maps one byte to one char, so the count equals CharStr.Length. Zero bytes are
          // kept in the result as '\0' chars.
          char[] c = new char[Ascii.GetCharCount(CharStr, 0, CharStr.Length)];
          Ascii.GetChars(CharStr, 0, CharStr.Length, c, 0);

          return new string(c);
      }
      
      /// <summary>
      /// Location is the file of the executing assembly, so this is its directory.
      /// </summary>
      public static string GetAppPath()
      {
          Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
          return Path.GetDirectoryName(assembly.Location);
      }

      public static string GetCurrentDirectory()
      {
          string filepath ="";
          StringBuilder fileName = new StringBuilder(256);
          // With IntPtr.Zero the call names the running process's own executable, so the result is
          // that file's directory, not a working directory. A zero return means failure and yields
          // an empty string.
          if( GetModuleFileName( IntPtr.Zero, fileName, fileName.Capacity )!=0)
              filepath=fileName.ToString();
          else
              return "";

          return Path.GetDirectoryName(filepath);
      }
      
  }
}
