using System;

namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 病例生成（MP4下载）任务的进度通知
    /// </summary>
    public class DownloadStatus
    {
        /// <summary>
        /// 任务Id
        /// </summary>
        public Guid Id { get; set; }
        public string UserId { get; set; }
        /// <summary>
        /// 病例Id
        /// </summary>
        public Guid CaseId { get; set; }
        public string CaseName { get; set; }
        public JobStatus Status { get; set; }
        /// <summary>
        /// 进度（百分比）
        /// </summary>
        public int Progress { get; set; }
        /// <summary>
        /// 保存路径
        /// </summary>
        public string SavePath { get; set; }
        /// <summary>
        /// 附带的消息（如取消原因）
        /// </summary>
        public string Message { get; set; }
    }
}
