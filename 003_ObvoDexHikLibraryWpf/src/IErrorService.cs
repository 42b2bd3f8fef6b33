namespace ObvoDex.HikLibrary.Wpf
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
}
