using System.Collections.Generic;

namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 文本素材
    /// </summary>
    public class TextMaterial : MaterialDto
    {
        /// <summary>
        /// 文本内容
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// 字体大小
        /// </summary>
        public int FontSize { get; set; }
        /// <summary>
        /// 文字颜色（RGB或ARGB字节）
        /// </summary>
        public List<byte> Foreground { get; set; }
        /// <summary>
        /// 背景颜色（RGB或ARGB字节）
        /// </summary>
        public List<byte> Background { get; set; }
    }
}
