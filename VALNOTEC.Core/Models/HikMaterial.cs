namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 海康设备素材（实时预览或回放）
    /// </summary>
    public class HikMaterial : MaterialDto
    {
        public string IPAddress { get; set; }
        public int Port { get; set; }
        public string LoginName { get; set; }
        public string LoginPwd { get; set; }
        /// <summary>
        /// 通道号
        /// </summary>
        public int Channel { get; set; }
    }
}
