using VALNOTEC.Core.Models;

namespace VALNOTEC.Widgets.Controls.Diagram
{
    /// <summary>
    /// 显示宽高比，如 16:9；无参构造为自由尺寸
    /// </summary>
    public class DisplayRatio
    {
        public DisplayRatio()
        {
        }

        public DisplayRatio(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// 宽的份数，自由尺寸为 0
        /// </summary>
        public int Width { get; }

        /// <summary>
        /// 高的份数，自由尺寸为 0
        /// </summary>
        public int Height { get; }

        /// <summary>
        /// 对应的素材宽高比
        /// </summary>
        public MaterialRatio Ratio { get; set; }

        public override string ToString()
        {
            return this.Width > 0 && this.Height > 0 ? $"{this.Width}:{this.Height}" : "自由尺寸";
        }
    }
}
