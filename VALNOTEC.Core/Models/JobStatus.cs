namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 病例生成（MP4下载）任务状态
    /// </summary>
    public enum JobStatus
    {
        NotStarted,
        Ready,
        InProgress,
        Completed,
        Succeed,
        Failed,
        /// <summary>
        /// 已取消（记录保留）
        /// </summary>
        Canceled,
        /// <summary>
        /// 取消并删除
        /// </summary>
        Cancel,
    }
}
