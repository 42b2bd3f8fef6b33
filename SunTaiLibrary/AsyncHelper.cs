/*
 * Blocks a synchronous caller until an async delegate finishes. The delegate runs on the thread
 * pool, so its awaits never try to resume on the caller's blocked context, and its exception is
 * rethrown unwrapped.
 */
using System;
using System.Threading.Tasks;

namespace SunTaiLibrary
{
    /// <summary>
    /// 在同步方法里运行异步方法
    /// </summary>
    public static class AsyncHelper
    {
        /// <summary>
        /// 在线程池上运行异步方法并等它结束，不占用调用方的同步上下文；异常原样抛出
        /// </summary>
        public static void RunSync(Func<Task> func)
        {
            Task.Run(func).GetAwaiter().GetResult();
        }
    }
}
