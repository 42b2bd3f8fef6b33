/*
 * Holds a LiteDB-keyed courseware record with an integer version used for upgrades and a boolean
 * packing flag.
 */
using LiteDB;
using System;

namespace VALNOTEC.Client.Models
{
    public class CoursewareInfo : IDbEntity
    {
        public ObjectId Id { get; set; }
        /// <summary>
        /// 版本号，升级场景使用
        /// </summary>
        public int Version { get; set; }
        /// <summary>
        /// 是否已经解压
        /// </summary>
        public bool IsPacked { get; set; }
    }
}
