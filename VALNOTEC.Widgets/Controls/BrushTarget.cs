namespace VALNOTEC.Widgets.Controls
{
    /// <summary>
    /// 颜色应用到的位置
    /// </summary>
    public enum BrushTarget
    {
        /// <summary>
        /// 前景色
        /// </summary>
        Foreground,
        /// <summary>
        /// 背景色
        /// </summary>
        Background,
    }
}
