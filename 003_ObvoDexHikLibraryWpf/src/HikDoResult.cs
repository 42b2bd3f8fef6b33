/*
 * Result type for library calls. Success is set by every constructor. The parameterless and data
 * constructors mean success, and Data carries values such as login ids, ports or structs.
 */
namespace ObvoDex.HikLibrary.Wpf
{
    public class HikDoResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Data { get; set; }
        public HikDoResult(bool res)
        {
            Success = res;
        }

        public HikDoResult(bool res,string message)
        {
            Success = res;
            Message = message;
        }

        /// <summary>
        /// An int or struct argument binds here and is boxed, because there is no implicit
        /// conversion to bool. Such a result is therefore always a success.
        /// </summary>
        public HikDoResult(object data)
        {
            Success = true;
            Data = data;
        }

        /// <summary>
        /// A plain success with no message or data.
        /// </summary>
        public HikDoResult() { Success = true; }
    }
}
