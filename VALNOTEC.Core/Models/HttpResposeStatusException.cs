using System;

namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 接口返回了不成功的状态码
    /// </summary>
    public class HttpResposeStatusException : Exception
    {
        public HttpResposeStatusException(string statusCode, string statusMessage) : base(statusMessage)
        {
            StatusCode = statusCode;
        }

        /// <summary>
        /// 服务端状态码
        /// </summary>
        public string StatusCode { get; }
    }
}
