namespace VALNOTEC.Client.Models.Dto
{
    /// <summary>
    /// 最新版本信息
    /// </summary>
    public class ValnotecVersions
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
