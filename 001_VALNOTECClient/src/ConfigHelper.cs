namespace VALNOTEC.Client
{
    /// <summary>
    /// 启动时的配置
    /// </summary>
    public static class ConfigHelper
    {
        /// <summary>
        /// 从客户端设置读出服务端接口地址和云存储地址，写到Config
        /// </summary>
        public static void Settings()
        {
            Config.ValnotecApi_Address = Properties.Settings.Default.ValnotecApi_Address;
            Config.CosBaseAddress = Properties.Settings.Default.CosBaseAddress;
        }
    }
}
