/*
 * Stores one captured operation as a LiteDB record keyed by an ObjectId.
 */
using LiteDB;

namespace VALNOTEC.Client.Models
{
    public class CaptureLogInfo
    {
        /// <summary>
        /// 数据库主键
        /// </summary>
        public ObjectId Id { get; set; }
        public AppDataCaptureOperationType Operation { get; set; }
    }
}
