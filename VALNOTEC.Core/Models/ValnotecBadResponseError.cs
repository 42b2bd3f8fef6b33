namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 请求失败时服务端返回的错误结构
    /// </summary>
    public class ValnotecBadResponseError
    {
        public string StatusCode { get; set; }
        public string StatusMessage { get; set; }
    }
}
