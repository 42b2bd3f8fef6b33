/*
 * A ListBox that lays its items out on a Canvas. Each generated container binds its canvas
 * position and its size to the Left, Top, Width and Height of the data item it shows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SunTaiLibrary.Controls
{
    /// <summary>
    /// 图表列表：各项按数据项的 Left/Top/Width/Height 摆在画布上
    /// </summary>
    public class DiagramListBox : ListBox
    {
        static DiagramListBox()
        {
            // The default panel is set once for the whole type and sealed, so this single shared
            // template cannot change after it becomes every instance's default.
            var panel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Canvas)));
            panel.Seal();
            ItemsPanelProperty.OverrideMetadata(typeof(DiagramListBox), new FrameworkPropertyMetadata(panel));
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            // This step is skipped when the item is its own container. The bindings have no
            // source, so they resolve against the container's DataContext, which is the data item.
            if (element is ListBoxItem container && !ReferenceEquals(container, item))
            {
                container.SetBinding(Canvas.LeftProperty, new Binding("Left"));
                container.SetBinding(Canvas.TopProperty, new Binding("Top"));
                container.SetBinding(WidthProperty, new Binding("Width"));
                container.SetBinding(HeightProperty, new Binding("Height"));
            }
        }
    }
}
