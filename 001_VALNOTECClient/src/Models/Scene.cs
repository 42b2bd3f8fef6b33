using VALNOTEC.Core.Enum.Old;
using LiteDB;
using System;
using System.Collections.Generic;

namespace VALNOTEC.Client.Models
{
    /// <summary>
    /// 场景
    /// </summary>
    public class Scene : IDbEntity
    {
        /// <summary>
        /// 场景Id
        /// </summary>
        public ObjectId Id { get; set; }
        /// <summary>
        /// 场景名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 场景中的素材列表
        /// </summary>
        public List<Material> Materials { get; set; } = new List<Material>();
        /// <summary>
        /// 排序
        /// </summary>
        public int Sort { get; set; }
        /// <summary>
        /// 场景的背景图片
        /// </summary>
        public string ScencBackgroundUrl { get; set; }
        /// <summary>
        /// 场景创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// 场景素材分组列表
        /// </summary>
        public List<MaterialGroup> Groups { get; set; } = new List<MaterialGroup>();
        /// <summary>
        /// 标签列表
        /// </summary>
        public List<Thumbtack> Thumbtacks { get; set; } = new List<Thumbtack>();
        /// <summary>
        /// 合流视频通道信息
        /// </summary>
        public List<MegerVideoRack> MegerVideoRackList { get; set; } = new List<MegerVideoRack>();
        /// <summary>
        /// 场景宽度
        /// </summary>
        public double AreaWidth { get; set; }
        /// <summary>
        /// 场景高度
        /// </summary>
        public double AreaHeight { get; set; }
    }
}
