/*
 * Declares IMessenger message types; each carries at most one value, set through its constructor:
 * a DownloadStatus, an output path or a task Guid. DownloadedReLoginMsg and PauseRealtimePlayMsg
 * carry no value and signal by their type alone.
 */
using VALNOTEC.Core.Models;
using System;

namespace VALNOTEC.Client
{
    /// <summary>
    /// 限额用户重新登录获取最新积分
    /// </summary>
    public class DownloadedReLoginMsg : IMessenger
    {
        public DownloadedReLoginMsg()
        {
        }
    }

    public class LocalMergeCaseStatusMsg : IMessenger
    {
        /// <summary>
        /// Read-only after construction, unlike the settable payloads of the other messages.
        /// </summary>
        public DownloadStatus RecivedMsg { get; }
        public LocalMergeCaseStatusMsg(DownloadStatus msg)
        {
            this.RecivedMsg = msg;
        }
    }

    #region ProgressingWindowModels 导出病例进度窗口使用的通知消息模型
    /// <summary>
    /// 通知打开导出完成窗口
    /// </summary>
    public class DownloadMp4Msg : IMessenger
    {
        public string OutputPath { get; set; }  
        public DownloadMp4Msg(string outputPath)
        {
            this.OutputPath = outputPath;
        }
    }

  
    /// <summary>
    /// 通知取消下载mp4
    /// </summary>
    public class CancelDownloadMp4Msg : IMessenger
    {
        public Guid TaskId { get; set; }
        public CancelDownloadMp4Msg(Guid taskId)
        {
            this.TaskId = taskId;
        }
    }

    /// <summary>
    /// 对非本工作站可用的直传病例  系统提示处理后关闭当前病例相关的预览窗口
    /// </summary>
    public class PauseRealtimePlayMsg : IMessenger
    {
        public PauseRealtimePlayMsg()
        {
        }
    }

    #endregion
}
