namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 云存储配置
    /// </summary>
    public class CosOptions
    {
        /// <summary>
        /// 对象访问地址，对象key接在后面
        /// </summary>
        public string BaseUrl { get; set; }
    }
}
