using System;
using System.Runtime.InteropServices;

namespace SunTaiLibrary.Helpers
{
    /// <summary>
    /// 本机系统相关的帮助类
    /// </summary>
    public static class LocalHelper
    {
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
            SetThreadExecutionState(keepAwake ? ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED : ES_CONTINUOUS);
        }
    }
}
