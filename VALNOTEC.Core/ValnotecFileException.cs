using System;

namespace VALNOTEC.Core
{
    /// <summary>
    /// 病例文件操作异常
    /// </summary>
    public class ValnotecFileException : Exception
    {
        public ValnotecFileException(string message) : base(message)
        {
        }
    }
}
