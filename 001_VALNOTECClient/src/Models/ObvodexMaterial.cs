using MaterialType = VALNOTEC.Core.Enum.Old.MaterialType;
using VALNOTEC.Client.Models.Data;
using System;

namespace VALNOTEC.Client.Models
{
    #region 素材
    /// <summary>
    /// 回放素材（完整信息）
    /// </summary>
    public class BackPlayMaterial : ObvodexMaterial
    {
        /// <summary>
        /// 素材类型（回放）
        /// </summary>
        public override MaterialType Type => MaterialType.BackPlay;
        /// <summary>
        /// 回放开始时间
        /// </summary>
        public DateTime BeginTime { get; set; }
        /// <summary>
        /// 回放结束时间
        /// </summary>
        public DateTime EndTime { get; set; }
    }
    /// <summary>
    /// 设备预览素材
    /// </summary>
    public class DevicePreviewMatrerial : ObvodexMaterial
    {
        /// <summary>
        /// 素材类型（设备预览）
        /// </summary>
        public override MaterialType Type => MaterialType.DevicePreview;
    }
    /// <summary>
    /// Derives straight from Material and carries no signal info.
    /// </summary>
    public class DicomMaterial : Material
    {
        /// <summary>
        /// 素材类型（Dicom文件）
        /// </summary>
        public override MaterialType Type => MaterialType.Dicom;
        /// <summary>
        /// dicom 文件路径
        /// </summary>
        public string File { get; set; }
    }
    /// <summary>
    /// Base for materials fed by a device signal; the signal travels with the material.
    /// </summary>
    public abstract class ObvodexMaterial : Material
    {
        public ObvoDexSignalInfo ObvoDexSignalInfo { get; set; }
    }

    /// <summary>
    /// 图片素材（可轮播）
    /// </summary>
    public class ImageMaterial : Material
    {
        /// <summary>
        /// 素材类型（图片）
        /// </summary>
        public override MaterialType Type => MaterialType.Image;
        /// <summary>
        /// 待轮播图片路径
        /// </summary>
        public System.Collections.Generic.List<string> ImagePaths { get; set; } = new();
        /// <summary>
        /// 当前显示图片排序
        /// </summary>
        public int ImageIndex { get; set; }
    }
    /// <summary>
    /// 直播预览素材
    /// </summary>
    public class LivePreviewMaterial : ObvodexMaterial
    {
        /// <summary>
        /// 素材类型（直播）
        /// </summary>
        public override MaterialType Type => MaterialType.LivePreview;
    }
    /// <summary>
    /// 素材基类
    /// </summary>
    public abstract class Material
    {
        /// <summary>
        /// 素材类型
        /// </summary>
        public abstract MaterialType Type { get; }
        /// <summary>
        /// 素材Id
        /// </summary>
        public LiteDB.ObjectId Id { get; set; } = LiteDB.ObjectId.NewObjectId();
        /// <summary>
        /// 素材名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 素材创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public int Sort { get; set; }
        /// <summary>
        /// 缩放比例
        /// </summary>
        public double DisplayRatio { get; set; } = 1;
        /// <summary>
        /// 素材尺寸
        /// </summary>
        public System.Windows.Size Size { get; set; } = new System.Windows.Size(200, 100);
        /// <summary>
        /// /素材位置
        /// </summary>
        public System.Windows.Point Point { get; set; } = new System.Windows.Point(50, 50);
    }
    /// <summary>
    /// 马赛克素材
    /// </summary>
    public class MosaicMaterial : Material
    {
        /// <summary>
        /// 素材类型（马赛克）
        /// </summary>
        public override MaterialType Type => MaterialType.Mosaic;
        /// <summary>
        /// 马赛克素材图片路径
        /// </summary>
        public string ImageUri { get; } = "/VALNOTEC.Client;component/Resources/mosaic.png";
    }
    /// <summary>
    /// PPT素材
    /// </summary>
    public class PPTMaterial : Material
    {
        /// <summary>
        /// 素材类型（PPT）
        /// </summary>
        public override MaterialType Type => MaterialType.PPT;
        public string PPTpath { get; set; }
    }
    /// <summary>
    /// 文本素材
    /// </summary>
    public class TextMaterial : Material
    {
        /// <summary>
        /// 素材类型（文本框）
        /// </summary>
        public override MaterialType Type => MaterialType.TextBox;
        /// <summary>
        /// 文本内容
        /// </summary>
        public string TextContent { get; set; } = string.Empty;
        /// <summary>
        /// 字体大小
        /// </summary>
        public int FontSize { get; set; }
        /// <summary>
        /// 文字颜色
        /// </summary>
        public System.Windows.Media.Color Foreground { get; set; }
        /// <summary>
        /// 背景颜色
        /// </summary>
        public System.Windows.Media.Color Background { get; set; }
    }
    /// <summary>
    /// 回放素材（视频）
    /// </summary>
    public class VideoBackPlayMaterial : Material
    {
        public VideoBackPlayMaterial() { }
        /// <summary>
        /// Copies layout and identity from the playback material, so the video takes the playback
        /// item's place with the same Id.
        /// </summary>
        public VideoBackPlayMaterial(BackPlayMaterial bpm,DateTime startTime,DateTime stopTime)
        {
            CreateTime = bpm.CreateTime;
            StartTime = startTime;
            EndTime = stopTime;
            DisplayRatio = bpm.DisplayRatio;
            Id = bpm.Id;
            Name = bpm.Name;
            Point = bpm.Point;
            Size = bpm.Size;
            Sort = bpm.Sort;
            SignalInfo = bpm.ObvoDexSignalInfo;
            // The path is just a random file name with no folder, resolved against the current
            // directory unless a folder is prefixed later.
            FilePath = System.IO.Path.GetRandomFileName();
        }
        /// <summary>
        /// 视频文件路径
        /// </summary>
        public string FilePath { get; set; }
        /// <summary>
        /// Has its own start and end plus a file, unlike BackPlayMaterial, which holds only the
        /// time range.
        /// </summary>
        public override MaterialType Type => MaterialType.BackPlayVideo;

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public ObvoDexSignalInfo SignalInfo { get; set; }
    }
    /// <summary>
    /// 视频素材
    /// </summary>
    public class VideoMaterial : Material
    {
        /// <summary>
        /// 素材类型（视频）
        /// </summary>
        public override MaterialType Type => MaterialType.Video;

        /// <summary>
        /// 待播放视频路径（支持多视频）
        /// </summary>
        public System.Collections.Generic.List<string> VideoPaths { get; set; }
    }
    #endregion
}
