using System.Collections.Generic;

namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 文件素材（图片、视频、文档、DICOM等），文件以对象key或本地文件名记录
    /// </summary>
    public class FileMaterial : MaterialDto
    {
        /// <summary>
        /// 文件地址
        /// </summary>
        public List<string> Urls { get; set; } = new List<string>();
    }
}
