namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 服务端接口的返回结构，StatusCode为"000000"表示成功
    /// </summary>
    public class ValnotecResponse
    {
        public ValnotecResponse()
        {
        }

        public ValnotecResponse(string statusCode, string statusMessage)
        {
            StatusCode = statusCode;
            StatusMessage = statusMessage;
        }

        public string StatusCode { get; set; }
        public string StatusMessage { get; set; }

        public bool IsSuccessCode => StatusCode == "000000";
    }

    /// <summary>
    /// 带数据的返回结构
    /// </summary>
    public class ValnotecResponse<T> : ValnotecResponse
    {
        public ValnotecResponse()
        {
        }

        public ValnotecResponse(string statusCode, string statusMessage) : base(statusCode, statusMessage)
        {
        }

        public T Data { get; set; }
    }
}
