using System;

namespace ObvoDex.HikLibrary.Sdk.Utils
{
    public static class DvrExtension
    {
        /// <summary>
        /// Copies the date and time to the native struct in whole seconds.
        /// </summary>
        public static void SetDateTime(ref CHCNetSDK.NET_DVR_TIME source, DateTime time)
        {
            source.dwYear = (uint)time.Year;
            source.dwMonth = (uint)time.Month;
            source.dwDay = (uint)time.Day;
            source.dwHour = (uint)time.Hour;
            source.dwMinute = (uint)time.Minute;
            source.dwSecond = (uint)time.Second;
        }
    }
}
