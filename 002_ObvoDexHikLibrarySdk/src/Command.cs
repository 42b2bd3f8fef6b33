namespace ObvoDex.HikLibrary.Sdk
{
    /// <summary>
    /// Numbering starts at 1, so default(Command) is 0 and matches no member; members after
    /// RealPreview take 2 through 5 by position.
    /// </summary>
    public enum Command
    {
        /// <summary>
        /// 实时预览
        /// </summary>
        RealPreview = 1,

        /// <summary>
        /// 回放预览(默认时间显示，没有时间框)
        /// </summary>
        BackPreview,

        /// <summary>
        /// 停止预览
        /// </summary>
        StopPreview,

        /// <summary>
        /// 回放预览, 修改时间显示，有时间框
        /// </summary>
        ChangePlayTime,

        /// <summary>
        /// 回放预览(自定时间显示，有时间框)
        /// </summary>
        BackPlayTime
    }
}
