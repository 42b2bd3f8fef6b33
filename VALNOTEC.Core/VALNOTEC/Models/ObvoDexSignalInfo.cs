namespace VALNOTEC.Models
{
    /// <summary>
    /// 信号（设备通道）信息，服务端设备列表和本地设备都用它
    /// </summary>
    public class ObvoDexSignalInfo
    {
        /// <summary>
        /// Ip地址
        /// </summary>
        public string IpAddress { get; set; }

        /// <summary>
        /// 服务端口
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// 通道号
        /// </summary>
        public int Channel { get; set; }

        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// 登录用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 登录密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 导管室名称，信号列表按它分组
        /// </summary>
        public string CatheterRoomName { get; set; }
    }
}
