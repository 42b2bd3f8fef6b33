using System;

namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 回放视频素材：从设备下载的一段录像文件，记着来源设备和时间段
    /// </summary>
    public class VideoBackPlayMaterial : FileMaterial
    {
        /// <summary>
        /// 录像开始时间
        /// </summary>
        public DateTime StartTime { get; set; }
        /// <summary>
        /// 录像结束时间
        /// </summary>
        public DateTime EndTime { get; set; }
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
