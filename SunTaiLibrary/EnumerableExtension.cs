/*
 * Small helpers over sequences and lists: null or empty tests, eager iteration, acting on only the
 * first element, bounds-checked indexing, replacing contents, trimming the tail, and stepping to a
 * neighbour. The neighbour lookups locate the item with IndexOf and then reuse TryGetElement's
 * bounds check. As a result, a missing item, the first element and the last element all come back
 * as false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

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
            // The iteration runs immediately. Because the original source is returned, a lazy
            // query is enumerated again by whatever comes next in the chain.
            foreach (var item in source)
            {
                action(item);
            }
            return source;
        }

        /// <summary>
        /// 集合没有元素
        /// </summary>
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            // Unlike IsNullOrEmpty, this throws on a null source, because Any rejects null.
            return !source.Any();
        }

        /// <summary>
        /// 对第一个元素执行操作，集合为空时什么也不做
        /// </summary>
        public static void ForFirst<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
                // Returning after the first item stops the enumeration, so later elements of a
                // lazy source are never produced.
                return;
            }
        }

        /// <summary>
        /// 对第一个元素执行异步操作，集合为空时什么也不做
        /// </summary>
        public static async Task ForFirstAsync<T>(this IEnumerable<T> source, Func<T, Task> action)
        {
            foreach (var item in source)
            {
                await action(item);
                return;
            }
        }

        /// <summary>
        /// 按下标取元素，下标越界或集合为null时返回false
        /// </summary>
        public static bool TryGetElement<T>(this IList<T> source, int index, out T element)
        {
            // Both ends of the range are checked. For example, with Count 3, only indexes 0, 1 and
            // 2 succeed, and -1 and 3 return false.
            if (source != null && index >= 0 && index < source.Count)
            {
                element = source[index];
                return true;
            }
            element = default;
            return false;
        }

        /// <summary>
        /// 清空集合后放入新的元素
        /// </summary>
        public static void Reset<T>(this ICollection<T> source, IEnumerable<T> items)
        {
            source.Clear();
            foreach (var item in items)
            {
                source.Add(item);
            }
        }

        /// <summary>
        /// 移除指定元素之后的所有元素；includeItem为true时连同该元素一起移除。元素不在集合中时什么也不做
        /// </summary>
        public static void RemoveTail<T>(this IList<T> source, T item, bool includeItem = false)
        {
            var index = source.IndexOf(item);
            if (index < 0)
            {
                return;
            }
            var from = includeItem ? index : index + 1;
            // Elements are removed from the end backwards so the remaining indexes stay valid. For
            // example, [a,b,c,d] with item b gives from 2 and leaves [a,b]; with includeItem true
            // it gives from 1 and leaves [a].
            for (int i = source.Count - 1; i >= from; i--)
            {
                source.RemoveAt(i);
            }
        }
        /// <summary>
        /// 取指定元素的下一个元素，元素不在集合中或已是最后一个时返回false
        /// </summary>
        public static bool TryGetNext<T>(this IList<T> source, T item, out T next)
        {
            var index = source.IndexOf(item);
            // A missing item is mapped to -1 on purpose. Without that, -1 + 1 would be 0 and the
            // first element would be returned. With duplicates, IndexOf uses the first occurrence.
            return source.TryGetElement(index < 0 ? -1 : index + 1, out next);
        }

        /// <summary>
        /// 取指定元素的上一个元素，元素不在集合中或已是第一个时返回false
        /// </summary>
        public static bool TryGetPrev<T>(this IList<T> source, T item, out T prev)
        {
            // No special case is needed here. A missing item gives -2 and the first element gives
            // -1, and both fail the bounds check.
            return source.TryGetElement(source.IndexOf(item) - 1, out prev);
        }
    }
}
