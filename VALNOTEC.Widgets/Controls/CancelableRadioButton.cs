using System.Windows;
using System.Windows.Controls;

namespace VALNOTEC.Widgets.Controls
{
    /// <summary>
    /// 再次点击可取消选中的单选按钮
    /// </summary>
    public class CancelableRadioButton : RadioButton
    {
        public static readonly DependencyProperty FinalCheckedProperty =
            DependencyProperty.Register(nameof(FinalChecked), typeof(bool?), typeof(CancelableRadioButton), new PropertyMetadata(false));

        /// <summary>
        /// 点击后最终的选中状态（Click 事件里已是新状态）
        /// </summary>
        public bool? FinalChecked
        {
            get => (bool?)this.GetValue(FinalCheckedProperty);
            set => this.SetValue(FinalCheckedProperty, value);
        }

        protected override void OnToggle()
        {
            if (this.IsChecked == true)
            {
                this.IsChecked = false;
            }
            else
            {
                base.OnToggle();
            }
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            this.FinalChecked = true;
            base.OnChecked(e);
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            this.FinalChecked = false;
            base.OnUnchecked(e);
        }
    }
}
