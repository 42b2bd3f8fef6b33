namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 服务端下发的客户端配置
    /// </summary>
    public class ConfigValnotecDto
    {
        /// <summary>
        /// 云存储配置
        /// </summary>
        public CosOptions CosOptions { get; set; }
        /// <summary>
        /// 社区页地址
        /// </summary>
        public string CommunityWebSite { get; set; }
    }
}
