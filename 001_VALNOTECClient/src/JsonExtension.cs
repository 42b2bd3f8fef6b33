/*
 * Serializes any object with Newtonsoft's default settings; a null source yields the text null.
 */
using Newtonsoft.Json;

namespace VALNOTEC.Client
{
    /// <summary>
    /// JSON扩展方法
    /// </summary>
    public static class JsonExtension
    {
        /// <summary>
        /// 对象转成JSON文本，用于日志
        /// </summary>
        public static string ToJsonString(this object source)
        {
            return JsonConvert.SerializeObject(source);
        }
    }
}
