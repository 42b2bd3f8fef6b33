namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 文件同步（上传到云存储）状态
    /// </summary>
    public enum FileSyncState
    {
        /// <summary>
        /// 未同步
        /// </summary>
        None,
        /// <summary>
        /// 同步中
        /// </summary>
        Sync,
        /// <summary>
        /// 已同步
        /// </summary>
        Done,
    }
}
