/*
 * Applies fixed connection-wait and reconnect settings to the native network SDK. Neither call
 * takes a login handle, and neither result is checked.
 */
namespace ObvoDex.HikLibrary.Wpf
{
    using static CHCNetSDK;

    /// <summary>
    /// 设备通用模块
    /// </summary>
    public class CommonModule : ICommonModule
    {
        public void SetConnectTime()
        {
            NET_DVR_SetConnectTime(2000, 1);
        }
        public void SetReconnect()
        {
            NET_DVR_SetReconnect(10000, 1);
        }
    }
}
