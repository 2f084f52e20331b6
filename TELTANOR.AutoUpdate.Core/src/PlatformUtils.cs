/*
 * Reports whether the process runs on 32-bit or 64-bit Windows: a 64-bit process means X64, and a
 * 32-bit process on Windows 5.1 or later asks kernel32 whether it runs under WOW64, so a 64-bit OS
 * still reports X64.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace TELTANOR.AutoUpdate.Core
{
  public static class PlatformUtils
  {
    public static Platform GetCurrentPlatform()
    {
      Platform platform;
      if (IntPtr.Size == 4)
      {
        // Version 5.1 or higher, e.g. 6.0 or 5.2, reaches the kernel32 call; older versions
        // default to X86.
        if (Environment.OSVersion.Version.Major > 5 || Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor >= 1)
        {
          Process currentProcess = Process.GetCurrentProcess();
          bool Wow64Process;
          PlatformUtils.IsWow64Process(currentProcess.Handle, out Wow64Process);
          if (Wow64Process)
          {
            platform = Platform.X64;
          }
          else
          {
            platform = Platform.X86;
          }
        }
        else
        {
          platform = Platform.X86;
        }
      }
      else if (IntPtr.Size == 8)
      {
        platform = Platform.X64;
      }
      else
      {
        // Pointer sizes other than 4 or 8 bytes are rejected.
        throw new InvalidOperationException("The current platform is not supported.");
      }
      return platform;
    }

    [DllImport("kernel32.dll")]
    private static extern bool IsWow64Process(IntPtr hProcess, out bool Wow64Process);
  }
}
