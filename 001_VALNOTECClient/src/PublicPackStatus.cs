namespace VALNOTEC.Client
{
    /// <summary>
    /// 回放视频下载（打包）的结果
    /// </summary>
    public enum PublicPackStatus
    {
        /// <summary>
        /// 全部下载成功
        /// </summary>
        Ok,
        /// <summary>
        /// 下载失败
        /// </summary>
        Fail,
        /// <summary>
        /// 用户已取消
        /// </summary>
        Cancel,
    }
}
