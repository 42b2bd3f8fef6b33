using System;

namespace VALNOTEC.Client.Models
{
    /// <summary>
    /// One captured app event with the context it occurred in.
    /// </summary>
    public class AppDataCaptureOperationInfo
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// 应用ID
        /// </summary>
        public string AppId { get; set; }
        /// <summary>
        /// 应用版本
        /// </summary>
        public string AppVersion { get; set; }
        /// <summary>
        /// 运行平台
        /// </summary>
        public string Platform { get; set; }
        /// <summary>
        /// 操作系统版本
        /// </summary>
        public string OsVersion { get; set; }
        /// <summary>
        /// 设备号
        /// </summary>
        public string Device { get; set; }
        /// <summary>
        /// 事件类Id
        /// </summary>
        public AppDataCaptureOperationType EventId { get; set; }
        /// <summary>
        /// 事件类发生时间
        /// </summary>
        public DateTime EventTime { get; set; }
        /// <summary>
        /// 额外数据
        /// </summary>
        public object ExtraData { get; set; }
    }
}
