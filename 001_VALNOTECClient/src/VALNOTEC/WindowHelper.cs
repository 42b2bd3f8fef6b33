/*
 * Extension that searches the visual tree below a parent for the first descendant of type T.
 */
using System.Windows;
using System.Windows.Media;

namespace VALNOTEC
{
  public static class WindowHelper
  {
    /// <summary>
    /// 递归获取子容器为T的对象
    /// </summary>
    public static T GetVisualChild<T>(this DependencyObject parent) where T : Visual
    {
      T visualChild = default(T);
      int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
      for (int childIndex = 0; childIndex < childrenCount; ++childIndex)
      {
        Visual child = (Visual) VisualTreeHelper.GetChild(parent, childIndex);
        visualChild = child as T;
        if (visualChild == null)
          visualChild = GetVisualChild<T>(child);
        if (visualChild != null)
          break;
      }
      return visualChild;
    }
  }
}
