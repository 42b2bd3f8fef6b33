/*
 * Computes the MD5 of a string's UTF-8 bytes as 32 lowercase hex characters. A null text is hashed
 * as empty text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace EMC.Elder
{
    /// <summary>
    /// MD5签名
    /// </summary>
    public static class MD5Helper
    {
        /// <summary>
        /// 文本按UTF-8编码后取MD5，返回小写十六进制串
        /// </summary>
        public static string MakeSign(string text)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }
    }
}
