/*
 * Walks up from an element, the element itself included, to the first ancestor of a given type. It
 * mixes the visual and logical trees as needed.
 */
using System.Windows;
using System.Windows.Media;

namespace SunTaiLibrary
{
    /// <summary>
    /// 可视树查找
    /// </summary>
    public static class VisualTreeHelperEx
    {
        /// <summary>
        /// 从 <paramref name="element"/> 自身开始向上查找第一个 <typeparamref name="T"/>，找不到时返回 null。
        /// 不在可视树中的元素（如 Run）沿逻辑树向上找。
        /// </summary>
        public static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null && element is not T)
            {
                // Visuals use their visual parent and fall back to the logical parent when that is
                // null. Content elements such as Run have no visual parent, so only the logical
                // tree is used for them.
                element = element is Visual || element is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element)
                    : LogicalTreeHelper.GetParent(element);
            }
            return element as T;
        }
    }
}
