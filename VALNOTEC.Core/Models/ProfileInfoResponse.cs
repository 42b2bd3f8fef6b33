namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 当前登录用户信息
    /// </summary>
    public class ProfileInfoResponse
    {
        /// <summary>
        /// 手机号
        /// </summary>
        public string Mobile { get; set; }
        /// <summary>
        /// 用户Id（HashIds编码）
        /// </summary>
        public string UserId { get; set; }
    }
}
