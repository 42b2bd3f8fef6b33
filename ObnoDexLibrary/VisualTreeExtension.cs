/*
 * Walks up from an element until it finds an ancestor of the requested type.
 */
using System.Windows;
using System.Windows.Media;

namespace ObnoDexLibrary
{
    /// <summary>
    /// 可视树扩展方法
    /// </summary>
    public static class VisualTreeExtension
    {
        /// <summary>
        /// 向上查找第一个 <typeparamref name="T"/> 类型的祖先（不含自身），找不到时返回 null。
        /// 不在可视树中的元素（如 Run）沿逻辑树向上找。
        /// </summary>
        public static T FindAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            var parent = GetParent(element);
            // Stops at the first T, or when no parent is left, so a missing ancestor yields null.
            while (parent != null && parent is not T)
            {
                parent = GetParent(parent);
            }
            return parent as T;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
            {
                // Uses the visual parent first and falls back to the logical parent when there is
                // no visual parent.
                return VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element);
            }
            // A null element returns null here, so FindAncestor called on null also returns null.
            return element == null ? null : LogicalTreeHelper.GetParent(element);
        }
    }
}
