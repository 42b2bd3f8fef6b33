/*
 * Outcome of an SDK wrapper call: a success flag, an optional error message and an optional
 * payload.
 */
namespace ObvoDex.HikLibrary.Sdk
{
    public class HikDoResult
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public object Data { get; set; }

        public HikDoResult()
        {
            Success = true;
        }
        public HikDoResult(bool res)
        {
            Success = res;
        }
        public HikDoResult(bool res, string message)
        {
            Success = res;
            Message = message;
        }
        /// <summary>
        /// An int argument such as a handle or position binds here and is boxed into Data, since C#
        /// has no implicit int-to-bool conversion.
        /// </summary>
        public HikDoResult(object data)
        {
            Data = data;
            Success = true;
        }
    }
}
