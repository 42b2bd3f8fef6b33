using System;
using System.Collections.Generic;
using System.Linq;

namespace SunTaiLibrary
{
    /// <summary>
    /// 集合扩展方法
    /// </summary>
    public static class EnumerableExtension
    {
        /// <summary>
        /// 集合为null或者没有元素
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        /// <summary>
        /// 集合不为null并且至少有一个元素
        /// </summary>
        public static bool HaveItems<T>(this IEnumerable<T> source)
        {
            return source != null && source.Any();
        }

        /// <summary>
        /// 对每个元素执行操作，立即执行，返回原集合以便继续链式调用
        /// </summary>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
            return source;
        }
    }
}
