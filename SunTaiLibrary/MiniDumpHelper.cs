/*
 * Writes a minidump of the current process to a file by calling dbghelp's MiniDumpWriteDump
 * through P/Invoke. Expected failures become a false result instead of an exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace SunTaiLibrary
{
    /// <summary>
    /// 通过dbghelp的MiniDumpWriteDump写入Dump文件（仅限Windows）
    /// </summary>
    public static class MiniDumpHelper
    {
        /// <summary>
        /// These values are passed straight through as the native dump type, and only Normal is
        /// defined here.
        /// </summary>
        public enum Option : uint
        {
            Normal = 0
        }

        /// <summary>
        /// 写入本进程的Dump文件，写不成时返回false；不在Windows上时什么也不写，总是返回false
        /// </summary>
        public static bool TryDump(string dmpPath, Option dmpType)
        {
            if (!OperatingSystem.IsWindows())
            {
                return false;
            }
            // Only I/O, access and missing-DLL errors are turned into false. Any other exception
            // reaches the caller.
            try
            {
                // FileMode.Create overwrites an existing dump at the same path.
                using var stream = new FileStream(dmpPath, FileMode.Create, FileAccess.ReadWrite, FileShare.Write);
                using var process = Process.GetCurrentProcess();
                // This returns false when the native call reports failure. Because the import sets
                // SetLastError, the Windows error code is then available from
                // Marshal.GetLastWin32Error.
                return MiniDumpWriteDump(process.Handle, (uint)process.Id, stream.SafeFileHandle, dmpType, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or DllNotFoundException)
            {
                return false;
            }
        }

        [DllImport("dbghelp.dll", SetLastError = true)]
        private static extern bool MiniDumpWriteDump(IntPtr hProcess, uint processId, SafeFileHandle hFile, Option dumpType, IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);
    }
}
