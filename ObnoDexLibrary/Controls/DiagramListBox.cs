/*
 * ListBox that wraps its items in DiagramListBoxItem containers, which carry the canvas position
 * and the drag handling.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObnoDexLibrary.Controls
{
    /// <summary>
    /// 图表列表：各项按自己的 Left/Top/Width/Height 摆在画布上，可用鼠标移动和改变大小
    /// </summary>
    public class DiagramListBox : ListBox
    {
        static DiagramListBox()
        {
            // Points the default style key at this type, so its own theme style is applied instead
            // of the plain ListBox style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DiagramListBox), new FrameworkPropertyMetadata(typeof(DiagramListBox)));
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DiagramListBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is DiagramListBoxItem;
        }
    }
}
