namespace VALNOTEC.Client
{
    /// <summary>
    /// 消息框的用户选择
    /// </summary>
    public enum MessageResult
    {
        /// <summary>
        /// 未选择（关闭了窗口）
        /// </summary>
        None,
        OK,
        Cancel,
    }
}
