namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 素材来源：按来源筛选素材时用的素材类型
    /// </summary>
    public static class MaterialSource
    {
        /// <summary>
        /// 海康设备的实时画面素材；MP4生成程序按图钉时间从设备取这些通道的录像
        /// </summary>
        public const MaterialType Hik = MaterialType.HikRealplay;
    }
}
