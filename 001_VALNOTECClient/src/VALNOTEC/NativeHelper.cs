using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace VALNOTEC
{
    public class NativeHelper
    {
        [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        public static extern bool SetProcessWorkingSetSize(
          IntPtr proc,
          IntPtr min,
          IntPtr max);

        public static void FlushMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;
            // Passing -1 for both sizes asks Windows to trim the process working set. The
            // collection and finalizer wait before it free managed memory first.
            SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, (IntPtr)(-1), (IntPtr)(-1));
        }
    }
}
