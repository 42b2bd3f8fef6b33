namespace VALNOTEC.Client
{
    /// <summary>
    /// 可勾选的项（素材、工具按钮、视频列表行）
    /// </summary>
    public interface ICheckable
    {
        /// <summary>
        /// 是否勾选
        /// </summary>
        bool IsChecked { get; set; }
    }
}
