using System;

namespace VALNOTEC.Core
{
    /// <summary>
    /// 输入校验不通过，消息直接提示给用户
    /// </summary>
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message)
        {
        }
    }
}
