using System;
using System.Collections.Generic;

namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 图钉：时间轴上的一个时刻，记着各素材在这一刻的位置
    /// </summary>
    public class ThumbtackDetailDto : IHaveGuidId
    {
        /// <summary>
        /// 图钉Id
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// 图钉名称（笔记）
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 图钉时间
        /// </summary>
        public DateTime? Time { get; set; }
        /// <summary>
        /// 语音文件
        /// </summary>
        public string VoiceUrl { get; set; }
        /// <summary>
        /// 所属病例Id
        /// </summary>
        public Guid PatientcaseId { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// 各素材在这个图钉上的位置
        /// </summary>
        public List<MaterialLocationDto> MaterialLocations { get; set; }
    }
}
