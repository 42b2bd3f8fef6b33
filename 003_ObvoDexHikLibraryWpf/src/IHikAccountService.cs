using System.Threading.Tasks;

namespace ObvoDex.HikLibrary.Wpf
{
    /// <summary>
    /// 抽象账户管理服务
    /// </summary>
    public interface IHikAccountService
    {
        /// <summary>
        /// 尝试异步登录
        /// </summary>
        /// <param name="ipaddress">设备IP</param>
        /// <param name="port">设备端口</param>
        /// <param name="account">设备账户</param>
        /// <param name="accountPwd">设备账户密码</param>
        Task<HikDoResult> TryLoginAsync(string ipaddress,
                                                                int port,
                                                                string account,
                                                                string accountPwd);

        /// <summary>
        /// 尝试退出登录
        /// </summary>
        /// <param name="loginId">登录Id</param>
        Task<HikDoResult> TryLoginOutAsync(int loginId);

        /// <summary>
        /// 释放SDK资源
        /// </summary>
        Task<HikDoResult> CleanUpAsync();
    }
}
