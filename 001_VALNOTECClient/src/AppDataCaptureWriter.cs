/*
 * Builds one record per captured operation with user, app, version, OS and device details. Each
 * record is appended to the capture file as a single JSON line.
 */
using Newtonsoft.Json;
using System.IO;
using VALNOTEC.Client.Models;

namespace VALNOTEC.Client
{
    /// <summary>
    /// 把采集的操作逐行写入数据采集文件（Bag.AppDataCaptureFile），退出时文件超过设置的大小就上传
    /// </summary>
    internal class AppDataCaptureWriter
    {
        private static readonly NLog.ILogger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Serializes appends from this writer so that lines written from different threads do not
        /// interleave.
        /// </summary>
        private readonly object writeLock = new object();

        /// <summary>
        /// 当前登录用户（手机号），未登录时为空
        /// </summary>
        public string UserId { get; set; } = "";

        /// <summary>
        /// 写入一次操作；写入失败只记日志，不影响操作本身
        /// </summary>
        public void Write(AppDataCaptureOperationType operation, object extraData = null)
        {
            try
            {
                var info = new AppDataCaptureOperationInfo
                {
                    UserId = this.UserId,
                    AppId = Properties.Settings.Default.AppKey,
                    AppVersion = typeof(AppDataCaptureWriter).Assembly.GetName().Version?.ToString(),
                    Platform = "pc",
                    OsVersion = Environment.OSVersion.VersionString,
                    Device = Environment.MachineName,
                    EventId = operation,
                    EventTime = DateTime.Now,
                    ExtraData = extraData
                };
                // Each record ends with a newline, so the file holds one JSON object per line.
                var line = JsonConvert.SerializeObject(info) + Environment.NewLine;
                lock (this.writeLock)
                {
                    File.AppendAllText(Bag.AppDataCaptureFile, line);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
    }
}
