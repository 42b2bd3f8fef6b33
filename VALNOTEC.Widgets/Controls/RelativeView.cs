using System.Windows;
using System.Windows.Controls;

namespace VALNOTEC.Widgets.Controls
{
    /// <summary>
    /// 用 ItemTemplate 显示 BindingContext 的视图
    /// </summary>
    public class RelativeView : ContentControl
    {
        public static readonly DependencyProperty BindingContextProperty =
            DependencyProperty.Register(nameof(BindingContext), typeof(object), typeof(RelativeView),
                new PropertyMetadata(null, (d, e) => ((RelativeView)d).Content = e.NewValue));

        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register(nameof(ItemTemplate), typeof(DataTemplate), typeof(RelativeView),
                new PropertyMetadata(null, (d, e) => ((RelativeView)d).ContentTemplate = (DataTemplate)e.NewValue));

        /// <summary>
        /// 要显示的数据
        /// </summary>
        public object BindingContext
        {
            get => this.GetValue(BindingContextProperty);
            set => this.SetValue(BindingContextProperty, value);
        }

        /// <summary>
        /// 显示数据所用的模板
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)this.GetValue(ItemTemplateProperty);
            set => this.SetValue(ItemTemplateProperty, value);
        }
    }
}
