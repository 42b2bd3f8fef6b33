namespace VALNOTEC.Client
{
    /// <summary>
    /// 消息框类型
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// 提示，只有确定
        /// </summary>
        Alert,
        /// <summary>
        /// 确认，确定或取消
        /// </summary>
        Confirm,
    }
}
