/*
 * Windows-only system helpers: keeping the machine and display awake through
 * SetThreadExecutionState, checking whether the process runs as Administrator, and granting the
 * built-in Users group full control of a folder tree. Each method first checks the platform and
 * quietly does nothing, or returns false, on other systems.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace SunTaiLibrary.Helpers
{
    /// <summary>
    /// 本机系统相关的帮助类
    /// </summary>
    public static class LocalHelper
    {
        /// <summary>
        /// With ES_CONTINUOUS, the requested state stays in force until the next call. Passing
        /// ES_CONTINUOUS alone clears the system and display requirements again.
        /// </summary>
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// 阻止或恢复系统休眠和关闭显示器；只在Windows上有效，其他系统什么也不做
        /// </summary>
        /// <param name="keepAwake">true阻止休眠，false恢复</param>
        public static void SetThreadExecutionState(bool keepAwake)
        {
            if (!OperatingSystem.IsWindows())
            {
                return;
            }
            // The native return value is not checked here, so a failed call goes unnoticed.
            SetThreadExecutionState(keepAwake ? ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED : ES_CONTINUOUS);
        }

        /// <summary>
        /// 当前进程是否以管理员身份运行；非Windows上为false
        /// </summary>
        public static bool IsUserAnAdmin()
        {
            if (!OperatingSystem.IsWindows())
            {
                return false;
            }
            // The identity is disposed as soon as the role check is done.
            using var identity = WindowsIdentity.GetCurrent();
            return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// 给本机Users组加上文件夹（含子文件夹和文件）的完全控制权限
        /// </summary>
        public static void AddUsersAccessRuleAllow(DirectoryInfo directory)
        {
            if (!OperatingSystem.IsWindows())
            {
                return;
            }
            // The group is named by its well-known SID rather than by text, so the lookup works
            // whatever the group is called in the system language.
            var users = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            var security = directory.GetAccessControl();
            // AddAccessRule adds to the existing rules. ContainerInherit and ObjectInherit make
            // subfolders and files inherit the rule, and PropagationFlags.None also applies it to
            // the folder itself.
            security.AddAccessRule(new FileSystemAccessRule(users, FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
            // Nothing changes on disk until this call. It throws if the process may not change the
            // folder's permissions.
            directory.SetAccessControl(security);
        }
    }
}
