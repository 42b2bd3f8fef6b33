using System.Collections.Generic;

namespace VALNOTEC.Core.Models.Dto
{
    /// <summary>
    /// 交给病例生成程序导出MP4的病例：病例信息、图钉、海康素材和输出位置
    /// </summary>
    public class PatientCaseForMp4Download : PatientcaseDto
    {
        public List<ThumbtackDetailDto> ThumbTacks { get; set; }
        public List<HikMaterial> Materials { get; set; }
        /// <summary>
        /// 输出位置
        /// </summary>
        public string OutputPath { get; set; }
    }
}
