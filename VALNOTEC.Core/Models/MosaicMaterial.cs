using System;
using System.Collections.Generic;

namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 马赛克（遮罩）素材，画在另一个素材上
    /// </summary>
    public class MosaicMaterial : MaterialDto
    {
        /// <summary>
        /// 被遮罩的素材Id
        /// </summary>
        public Guid ForeignMaterialId { get; set; }
        /// <summary>
        /// 笔画，每个数组是一笔
        /// </summary>
        public List<InkPoint[]> Points { get; set; }
    }
}
