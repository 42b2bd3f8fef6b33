using ObvoDex;
using NLog;
using System;

namespace VALNOTEC.Client.Models {
    /// <summary>
    /// 本地软件资源类的缓存信息
    /// </summary>
    public class LocalMetaCacheInfo {
        /// <summary>
        /// 主健
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// 存储位置
        /// </summary>
        public string ValnotecPath { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 作者
        /// </summary>
        public string Author { get; set; }
        /// <summary>
        /// 是否已经归档
        /// </summary>
        public bool IsPacked { get; set; }
    }
}
