namespace ObvoDex.HikLibrary.Sdk
{
    /// <summary>
    /// 错误信息服务
    /// </summary>
    public interface IErrorService
    {
        /// <summary>
        /// 获取错误信息
        /// <para>@return: 错误描述</para>
        /// </summary>
        HikDoResult GetError();
    }

    /// <summary>
    /// Reads the SDK's last error and returns its HikError description, or the number for an
    /// unknown code.
    /// </summary>
    public class ErrorService : IErrorService
    {
        public HikDoResult GetError()
        {
            var error = (HikError)CHCNetSDK.NET_DVR_GetLastError();
            return new HikDoResult(false, error.GetEnumDescription());
        }
    }
}
