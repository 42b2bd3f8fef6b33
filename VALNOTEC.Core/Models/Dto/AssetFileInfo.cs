using System;

namespace VALNOTEC.Core.Models.Dto
{
    /// <summary>
    /// 资源库里的资源文件
    /// </summary>
    public class AssetFileInfo
    {
        public Guid ResourceId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// 文件对象key
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// 缩略图对象key
        /// </summary>
        public string Thumbnail { get; set; }
        /// <summary>
        /// 资源类型（AssetResourceType）
        /// </summary>
        public int FileType { get; set; }
        public int FileSize { get; set; }
        public double? Duration { get; set; }
        public Guid DirectoryId { get; set; }
        public DateTime CreateTime { get; set; }
    }
}
