/*
 * Copies a DateTime's calendar and clock fields into the native time struct in place. Because the
 * extension takes the struct by ref, the caller's copy changes, and milliseconds are dropped.
 */
using System;

namespace ObvoDex.HikLibrary.Wpf
{
    using static CHCNetSDK;

    public static class DvrExtension
    {

        public static void SetDateTime(this ref NET_DVR_TIME source,DateTime time)
        {
            source.dwYear = (UInt32)time.Year;
            source.dwMonth = (UInt32)time.Month;
            source.dwDay = (UInt32)time.Day;
            source.dwHour = (UInt32)time.Hour;
            source.dwMinute = (UInt32)time.Minute;
            source.dwSecond = (UInt32)time.Second;
        }
    }
}
