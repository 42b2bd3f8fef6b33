/*
 * Common shape for records stored in LiteDB, keyed by ObjectId.
 */
using LiteDB;

namespace VALNOTEC.Client
{
    /// <summary>
    /// 存在LiteDB里的实体，以ObjectId为主键
    /// </summary>
    public interface IDbEntity
    {
        ObjectId Id { get; set; }
    }
}
