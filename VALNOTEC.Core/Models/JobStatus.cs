namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 病例生成（MP4下载）任务状态
    /// </summary>
    public enum JobStatus
    {
        NotStarted,
        Ready,
        /// <summary>
        /// 进行中（即 Ready：生成程序在进度中报告的状态）
        /// </summary>
        InProgress = Ready,
        Completed,
        /// <summary>
        /// 已成功（即 Completed）
        /// </summary>
        Succeed = Completed,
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
