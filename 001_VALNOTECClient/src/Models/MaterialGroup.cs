/*
 * Names a group of materials and lists their ObjectIds, starting as an empty list.
 */
using LiteDB;
using System.Collections.Generic;

namespace VALNOTEC.Client.Models
{
    /// <summary>
    /// 素材组
    /// </summary>
    public class MaterialGroup
    {
        public string Name { get; set; }
        public List<ObjectId> Children { get; set; } = new List<ObjectId>();
    }
}
