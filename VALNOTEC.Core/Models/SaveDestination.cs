namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 录制视频的保存方式
    /// </summary>
    public enum SaveDestination
    {
        /// <summary>
        /// 保存在本地
        /// </summary>
        Local,
        /// <summary>
        /// 上传至我的资料库
        /// </summary>
        Remote,
    }
}
