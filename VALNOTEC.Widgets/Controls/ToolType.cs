namespace VALNOTEC.Widgets.Controls
{
    /// <summary>
    /// 画板工具
    /// </summary>
    public enum ToolType
    {
        /// <summary>
        /// 无
        /// </summary>
        None,
        /// <summary>
        /// 自由绘制
        /// </summary>
        Draw,
        /// <summary>
        /// 画笔
        /// </summary>
        Pen,
        /// <summary>
        /// 箭头
        /// </summary>
        Arrow,
        /// <summary>
        /// 擦除笔画
        /// </summary>
        Erase,
        /// <summary>
        /// 橡皮擦
        /// </summary>
        Eraser,
        /// <summary>
        /// 文字
        /// </summary>
        Text,
        /// <summary>
        /// 直线
        /// </summary>
        Line,
        /// <summary>
        /// 矩形
        /// </summary>
        Rectangle,
        /// <summary>
        /// 椭圆
        /// </summary>
        Ellipse,
    }
}
