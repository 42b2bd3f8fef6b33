using System;
using System.Threading.Tasks;

namespace ObnoDex.ObjectExtension
{
    /// <summary>
    /// Task扩展方法
    /// </summary>
    public static class TaskExtension
    {
        /// <summary>
        /// 等待任务完成，超过指定毫秒数仍未完成时抛出TimeoutException（任务本身不被取消）
        /// </summary>
        public static async Task TimeoutAfter(this Task task, int millisecondsTimeout)
        {
            if (await Task.WhenAny(task, Task.Delay(millisecondsTimeout)) != task)
                throw new TimeoutException();
            await task;
        }
    }
}
