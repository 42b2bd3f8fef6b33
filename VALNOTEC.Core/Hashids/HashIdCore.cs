using HashidsNet;

namespace Hashids.net
{
    /// <summary>
    /// 服务端对外的用户Id是整数Id的Hashids编码（无盐）；这里还原为整数Id
    /// </summary>
    public class HashIdCore
    {
        private readonly HashidsNet.Hashids hashids = new HashidsNet.Hashids();

        /// <summary>
        /// 还原整数Id，无法还原时返回-1
        /// </summary>
        public int Decode(string hash)
        {
            var ids = this.hashids.Decode(hash);
            return ids.Length > 0 ? ids[0] : -1;
        }
    }
}
