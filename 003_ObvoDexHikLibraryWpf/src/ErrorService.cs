/*
 * Reads the native SDK's last error code and returns a failed result. The message is the matching
 * HikError description, or the enum name or number when there is none.
 */
namespace ObvoDex.HikLibrary.Wpf
{
    using static CHCNetSDK;

    public class ErrorService : IErrorService
    {
        /// <summary>
        /// 得到错误信息
        /// </summary>
        /// <returns></returns>
        public HikDoResult GetError()
        {
            var res = NET_DVR_GetLastError();
            var msg = ((HikError)res).GetEnumDescription();
            return new HikDoResult(false, msg);
        }
    }
}
