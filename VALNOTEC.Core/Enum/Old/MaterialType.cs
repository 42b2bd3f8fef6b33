namespace VALNOTEC.Core.Enum.Old
{
    /// <summary>
    /// 旧版素材类型（旧的场景模型使用）
    /// </summary>
    public enum MaterialType
    {
        /// <summary>
        /// 回放
        /// </summary>
        BackPlay,
        /// <summary>
        /// 回放视频
        /// </summary>
        BackPlayVideo,
        /// <summary>
        /// 设备预览
        /// </summary>
        DevicePreview,
        /// <summary>
        /// 直播预览
        /// </summary>
        LivePreview,
        /// <summary>
        /// Dicom文件
        /// </summary>
        Dicom,
        /// <summary>
        /// 图片
        /// </summary>
        Image,
        /// <summary>
        /// 马赛克
        /// </summary>
        Mosaic,
        PPT,
        /// <summary>
        /// 文本框
        /// </summary>
        TextBox,
        /// <summary>
        /// 视频
        /// </summary>
        Video,
    }
}
