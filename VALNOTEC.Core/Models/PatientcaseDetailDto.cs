using System.Collections.Generic;

namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 病例详情：病例信息和它的素材、图钉
    /// </summary>
    public class PatientcaseDetailDto : PatientcaseDto
    {
        /// <summary>
        /// 素材
        /// </summary>
        public List<MaterialDto> Materials { get; set; }
        /// <summary>
        /// 图钉
        /// </summary>
        public List<ThumbtackDetailDto> ThumbTacks { get; set; }
    }
}
