namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 登录返回，后续请求带上访问令牌
    /// </summary>
    public class LoginResponse
    {
        /// <summary>
        /// 访问令牌
        /// </summary>
        public string AccessToken { get; set; }
    }
}
