namespace ObvoDex.HikLibrary.Wpf
{
    /// <summary>
    /// 抽象通用模块
    /// </summary>
    public interface ICommonModule
    {
       
        /// <summary>
        /// 设置连接时间
        /// </summary>
        void SetConnectTime();


        /// <summary>
        /// 设置重连
        /// </summary>
        void SetReconnect();
    }
}
