/*
 * Converts a Unix timestamp in seconds to a local DateTime by adding seconds to the local epoch,
 * and prints the result to the console.
 */
using System;

namespace VALNOTEC
{
  public static class UnixDateTimeHelper
  {
    /// <summary>
    /// 时间戳转为C#格式时间
    /// </summary>
    public static DateTime UnixToTime(long unixTimeStamp)
    {
      DateTime dateTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
      DateTime dtResult = dateTime.AddSeconds(unixTimeStamp);
      Console.WriteLine(dtResult.ToString("yyyy/MM/dd HH:mm:ss:ffff"));
      return dtResult;
    }
  }
}
