namespace VALNOTEC.Client.Models.Dto
{
    /// <summary>
    /// 控制台发布的最新版本
    /// </summary>
    public class VersionResponse
    {
        public string Version { get; set; }
        /// <summary>
        /// 是否强制更新
        /// </summary>
        public bool ForceUpdate { get; set; }
        /// <summary>
        /// 下载地址
        /// </summary>
        public string Url { get; set; }
    }
}
