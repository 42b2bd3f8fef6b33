namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 素材类型
    /// </summary>
    public enum MaterialType
    {
        /// <summary>
        /// 图片
        /// </summary>
        Image,
        /// <summary>
        /// 视频
        /// </summary>
        视频,
        /// <summary>
        /// 流媒体视频
        /// </summary>
        StreamMedia,
        /// <summary>
        /// 音乐
        /// </summary>
        音乐,
        /// <summary>
        /// 病例打包文件
        /// </summary>
        Disease,
        /// <summary>
        /// DICOM文件
        /// </summary>
        DICOM,
        /// <summary>
        /// 影像归档（DICOM）
        /// </summary>
        PACS,
        /// <summary>
        /// 文档
        /// </summary>
        Office,
        Word,
        PPT,
        Excel,
        /// <summary>
        /// 文本
        /// </summary>
        Text,
        /// <summary>
        /// 文本素材
        /// </summary>
        TextMaterial,
        /// <summary>
        /// 马赛克
        /// </summary>
        Mosaic,
        /// <summary>
        /// 海康实时预览
        /// </summary>
        HikRealplay,
        /// <summary>
        /// 海康回放
        /// </summary>
        HikPlayback,
        /// <summary>
        /// 海康网络摄像机（即海康实时预览）
        /// </summary>
        IPCameraHik = HikRealplay,
        // 服务端按数值保存类型：其后各值保持原来的数值。
        /// <summary>
        /// 本地视频（离线回放）
        /// </summary>
        LocalVideo = HikPlayback + 2,
        /// <summary>
        /// 离线回放
        /// </summary>
        离线回放,
        /// <summary>
        /// 下载的回放视频
        /// </summary>
        VideoBack,
    }
}
